/*
 * Manages tab panels, each with a CanvasGroup, and their header TabTitles. Awake points the
 * current tab at the defaults. Start and Reset hide every panel and, if ShowDefaultTab is set,
 * show the default panel at full alpha. TabClick swaps the header states, fades out a visible
 * current panel over 0.2 s if there is one, then fades in over 0.5 s the panel whose GameObject
 * name matches the clicked header's TabName.
 */
using UnityEngine;
using DG.Tweening;

public class TabsController : MonoBehaviour 
{
    // Attributes
    public GameObject[] TabsList;
    public TabTitle[] TabTitleList;

    public GameObject DefaultTab;
    public TabTitle DefaultTabTitle;

    public bool ShowDefaultTab = true;

    private GameObject _actualTab;
    private TabTitle _actualTabTitle;

    public void Awake()
    {
        _actualTab = DefaultTab;
        _actualTabTitle = DefaultTabTitle;
    }

    public void Start()
    {
        foreach(GameObject tab in TabsList)
        {
            // Alpha is zeroed as well as the panel being deactivated, so a later fade-in starts
            // from transparent.
            tab.GetComponent<CanvasGroup>().alpha = 0f;
            tab.SetActive(false);
        }

        if(ShowDefaultTab)
        {
            _actualTab.SetActive(true);
            _actualTab.GetComponent<CanvasGroup>().alpha = 1f;

            _actualTabTitle.SetActive(true);
        }
    }

    public void Reset()
    {
        // The current header is reset here because the loop below touches only panels.
        _actualTab.GetComponent<CanvasGroup>().alpha = 0f;
        _actualTabTitle.SetActive(false);

        _actualTab = DefaultTab;
        _actualTabTitle = DefaultTabTitle;

        foreach(GameObject tab in TabsList)
        {
            tab.GetComponent<CanvasGroup>().alpha = 0f;
            tab.SetActive(false);
        }
        
        if(ShowDefaultTab)
        {
            _actualTab.SetActive(true);
            _actualTab.GetComponent<CanvasGroup>().alpha = 1f;
            
            _actualTabTitle.SetActive(true);
        }
    }

    private void ShowTab(string tabName)
    {
        foreach(GameObject tab in TabsList)
        {
            // Panels are matched by GameObject name; if none matches, _actualTab stays the
            // previous, now hidden, panel.
            if(tab.name == tabName)
            {
                tab.SetActive(true);
                tab.GetComponent<CanvasGroup>().DOFadeExtended(1f, 0.5f);
                _actualTab = tab;   
            }
        }
    }

    public void TabClick(TabTitle eventSource)
    {
        if(_actualTabTitle == null)
        {
            _actualTabTitle = DefaultTabTitle;
        }

        _actualTabTitle.SetActive(false);
        _actualTabTitle = eventSource;
        _actualTabTitle.SetActive(true);

        // There are three paths: an inactive current panel just shows the new one, a visible one
        // fades out first, and an active but fully transparent one is swapped at once.
        if(!_actualTab.activeSelf)
        {
            ShowTab(eventSource.TabName);   
        }
        else
        {
            if(_actualTab.GetComponent<CanvasGroup>().alpha > 0f)
            {
                _actualTab.GetComponent<CanvasGroup>().DOFadeExtended(0f, 0.2f)
                    .OnComplete(()=>
                    {
                        _actualTab.SetActive(false);
                        ShowTab(eventSource.TabName);   
                    });
            }
            else
            {
                ShowTab(eventSource.TabName);   
            }
        }
    }

    /// <summary>
    /// Lets an ordinary button open a tab by name; the first header with that TabName is used, and
    /// nothing happens if none matches.
    /// </summary>
    public void ButtonClickAsTab(string tabName)
    {
        foreach(TabTitle tabTitle in TabTitleList)
        {
            if(tabTitle.TabName == tabName)
            {
                TabClick(tabTitle);
                return;
            }
        }
    }
}
