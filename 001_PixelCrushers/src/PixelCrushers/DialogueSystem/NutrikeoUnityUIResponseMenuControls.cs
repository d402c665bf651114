using System;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// The response menu controls of the game's dialogue UI, hidden and shown with it.
    /// </summary>
    [Serializable]
    public class NutrikeoUnityUIResponseMenuControls : UnityUIResponseMenuControls
    {
    }
}
