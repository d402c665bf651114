using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Shows and hides the scene's tooltips, found by the name of their object: an active object with
/// a CanvasGroup (faded in to show, out to hide) and its text in a child Text. A tooltip hidden as
/// executed, its hint followed, is not shown again until Reset, when a new game starts.
/// </summary>
public class TooltipManager : MonoBehaviour
{
    private List<string> _executed = new List<string>();                           // Hints followed.
    private Dictionary<string, Coroutine> _timers = new Dictionary<string, Coroutine>(); // Pending hides.
    private List<string> _shown = new List<string>();

    /// <summary>
    /// Shows the tooltip with text for duration seconds; a new display restarts the duration.
    /// </summary>
    public void DisplayTooltip(string tooltipName, string text, float duration)
    {
        GameObject tooltip = GameObject.Find(tooltipName);
        if (tooltip == null)
        {
            return;
        }
        tooltip.GetComponentInChildren<Text>().text = text;
        Show(tooltip, tooltipName);
        _timers[tooltipName] = StartCoroutine(HideAfter(tooltipName, duration));
    }

    public void ShowTooltip(string tooltipName)
    {
        GameObject tooltip = GameObject.Find(tooltipName);
        if (tooltip != null && !_executed.Contains(tooltipName))
        {
            Show(tooltip, tooltipName);
        }
    }

    public void HideTooltip(string tooltipName, bool executed = false)
    {
        if (executed && !_executed.Contains(tooltipName))
        {
            _executed.Add(tooltipName);
        }
        StopTimer(tooltipName);
        _shown.Remove(tooltipName);
        GameObject tooltip = GameObject.Find(tooltipName);
        if (tooltip != null)
        {
            tooltip.GetComponent<CanvasGroup>().DOFadeExtended(0f, 0.2f);
        }
    }

    /// <summary>
    /// Hides every shown tooltip and forgets the followed hints.
    /// </summary>
    public void Reset()
    {
        foreach (string tooltipName in _shown.ToArray())
        {
            HideTooltip(tooltipName);
        }
        _executed.Clear();
    }

    private void Show(GameObject tooltip, string tooltipName)
    {
        StopTimer(tooltipName);
        tooltip.GetComponent<CanvasGroup>().DOFadeExtended(1f, 0.2f);
        if (!_shown.Contains(tooltipName))
        {
            _shown.Add(tooltipName);
        }
    }

    private IEnumerator HideAfter(string tooltipName, float duration)
    {
        yield return new WaitForSeconds(duration);
        _timers.Remove(tooltipName);
        HideTooltip(tooltipName);
    }

    private void StopTimer(string tooltipName)
    {
        if (_timers.ContainsKey(tooltipName))
        {
            StopCoroutine(_timers[tooltipName]);
            _timers.Remove(tooltipName);
        }
    }
}
