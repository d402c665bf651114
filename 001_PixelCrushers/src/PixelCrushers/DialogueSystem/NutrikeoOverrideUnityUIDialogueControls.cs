/*
 * Holds per-actor subtitle, subtitle-reminder and response-menu control sets, and hides each
 * assigned one when the component starts, leaving unassigned ones untouched.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Defines the UI controls assigned by an OverrideUnityUIDialogueControls object.
    /// </summary>
    [AddComponentMenu("Dialogue System/UI/Unity UI/Dialogue/Override/Override Unity UI Dialogue Controls")]
    public class NutrikeoOverrideUnityUIDialogueControls : MonoBehaviour
    {

        [Tooltip("Use these controls when playing subtitles through this actor")]
        public NutrikeoUnityUISubtitleControls subtitle;

        [Tooltip("Use these controls when showing subtitle reminders for actor")]
        public NutrikeoUnityUISubtitleControls subtitleReminder;

        [Tooltip("Use these controls when showing a response menu involving this actor")]
        public NutrikeoUnityUIResponseMenuControls responseMenu;

        /// <summary>
        /// Virtual; an override that skips calling this base leaves the controls in whatever state
        /// the scene set.
        /// </summary>
        public virtual void Start()
        {
            if (subtitle != null) subtitle.SetActive(false);
            if (subtitleReminder != null) subtitleReminder.SetActive(false);
            if (responseMenu != null) responseMenu.SetActive(false);
        }
    }
}
