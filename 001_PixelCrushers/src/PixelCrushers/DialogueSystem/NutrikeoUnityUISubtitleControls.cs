using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Subtitle controls that also show the speaker's portrait, taken from the actor's first
    /// portrait in the dialogue database; the portrait image is hidden when the actor has none.
    /// </summary>
    [Serializable]
    public class NutrikeoUnityUISubtitleControls : UnityUISubtitleControls
    {
        public override void SetSubtitle(Subtitle subtitle)
        {
            base.SetSubtitle(subtitle);
            if (portraitImage == null) return;

            Texture2D portrait = null;
            foreach (Actor actor in DialogueManager.Instance.MasterDatabase.actors)
            {
                if (actor.Name == subtitle.speakerInfo.nameInDatabase)
                {
                    portrait = actor.GetPortraitTexture(1);
                    break;
                }
            }
            portraitImage.gameObject.SetActive(portrait != null);
            if (portrait != null)
            {
                portraitImage.sprite = Sprite.Create(portrait, new Rect(0, 0, portrait.width, portrait.height), new Vector2(0.5f, 0.5f));
            }
        }
    }
}
