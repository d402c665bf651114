using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// The game's dialogue UI. A speaker that carries a NutrikeoOverrideUnityUIDialogueControls
    /// with subtitle controls shows its lines there; other speakers use the default panels.
    /// </summary>
    [AddComponentMenu("Dialogue System/UI/Unity UI/Dialogue/Nutrikeo Unity UI Dialogue UI")]
    public class NutrikeoUnityUIDialogueUI : UnityUIDialogueUI
    {
        protected override UnityUISubtitleControls GetSubtitleControls(Subtitle subtitle)
        {
            Transform speaker = subtitle.speakerInfo.transform;
            NutrikeoOverrideUnityUIDialogueControls overrides = (speaker != null) ? speaker.GetComponent<NutrikeoOverrideUnityUIDialogueControls>() : null;
            if ((overrides != null) && (overrides.subtitle != null))
            {
                return overrides.subtitle;
            }
            return base.GetSubtitleControls(subtitle);
        }
    }
}
