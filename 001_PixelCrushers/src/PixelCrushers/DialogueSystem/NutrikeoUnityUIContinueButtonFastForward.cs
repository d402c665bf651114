using UnityEngine;
using PixelCrushers;

namespace PixelCrushers.DialogueSystem
{

    /// <summary>
    /// This add-on component for Continue buttons allows the player to first 
    /// fast-forward typewriter effects on pressing a button. Add this to your
    /// Continue button.
    /// </summary>
    public class NutrikeoUnityUIContinueButtonFastForward : MonoBehaviour
    {
        public NutrikeoUnityUIDialogueUI dialogueUI;

        public UnityUITypewriterEffect typewriterEffect;

        public void Awake()
        {
            // References left unassigned in the inspector are searched for on wake.
            if (dialogueUI == null) dialogueUI = Tools.GetComponentAnywhere<NutrikeoUnityUIDialogueUI>(gameObject);
            if (typewriterEffect == null) typewriterEffect = gameObject.GetComponentInChildren<UnityUITypewriterEffect>();
        }

        /// <summary>
        /// A press while the typewriter runs only reveals the full line; a press when none is
        /// running continues the dialogue.
        /// </summary>
        public void OnFastForward()
        {
            if ((typewriterEffect != null) && typewriterEffect.IsPlaying)
            {
                typewriterEffect.Stop();
            }
            else if (dialogueUI != null)
            {
                dialogueUI.OnContinue();
            }
        }
    }
}
