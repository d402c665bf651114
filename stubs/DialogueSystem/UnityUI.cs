// Stand-in for the Dialogue System's Unity UI dialogue interface: the dialogue UI component, its
// subtitle and response menu controls, the typewriter effect that types a line over time, and the
// localizer that turns a UI Text's key into the database's text.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>One speaker's subtitle panel: the speaker's name and the line.</summary>
    [Serializable]
    public class UnityUISubtitleControls
    {
        public GameObject panel;
        public Text portraitName;
        public Image portraitImage;
        public Text line;

        public virtual void SetActive(bool value)
        {
            if (panel != null) panel.SetActive(value);
        }

        public virtual void SetSubtitle(Subtitle subtitle)
        {
            SetActive(true);
            if (portraitName != null) portraitName.text = subtitle.speakerInfo.Name;
            if (line == null) return;
            line.text = subtitle.formattedText.text;
            UnityUITypewriterEffect typewriter = line.GetComponent<UnityUITypewriterEffect>();
            if (typewriter != null) typewriter.StartTyping(line.text);
        }
    }

    [Serializable]
    public class UnityUIResponseMenuControls
    {
        public GameObject panel;

        public virtual void SetActive(bool value)
        {
            if (panel != null) panel.SetActive(value);
        }
    }

    /// <summary>Shows a conversation's lines, the player's in pcSubtitle and the others' in npcSubtitle.</summary>
    public class UnityUIDialogueUI : MonoBehaviour
    {
        public GameObject dialoguePanel;
        public UnityUISubtitleControls npcSubtitle = new UnityUISubtitleControls();
        public UnityUISubtitleControls pcSubtitle = new UnityUISubtitleControls();
        public UnityUIResponseMenuControls responseMenu = new UnityUIResponseMenuControls();

        public virtual void Open()
        {
            if (dialoguePanel != null) dialoguePanel.SetActive(true);
            npcSubtitle?.SetActive(false);
            pcSubtitle?.SetActive(false);
            responseMenu?.SetActive(false);
        }

        public virtual void Close()
        {
            npcSubtitle?.SetActive(false);
            pcSubtitle?.SetActive(false);
            responseMenu?.SetActive(false);
            if (dialoguePanel != null) dialoguePanel.SetActive(false);
        }

        public virtual void ShowSubtitle(Subtitle subtitle) => GetSubtitleControls(subtitle)?.SetSubtitle(subtitle);
        public virtual void HideSubtitle(Subtitle subtitle) => GetSubtitleControls(subtitle)?.SetActive(false);

        protected virtual UnityUISubtitleControls GetSubtitleControls(Subtitle subtitle) => subtitle.speakerInfo.isPlayer ? pcSubtitle : npcSubtitle;

        /// <summary>The player continues: the conversation goes on to its next line.</summary>
        public virtual void OnContinue() => DialogueManager.Continue();
    }

    /// <summary>Types its Text's line at charactersPerSecond.</summary>
    public class UnityUITypewriterEffect : MonoBehaviour
    {
        public float charactersPerSecond = 50f;
        string _text = string.Empty;
        float _shown;

        public bool IsPlaying { get; private set; }

        internal void StartTyping(string text)
        {
            _text = text ?? string.Empty;
            _shown = 0f;
            IsPlaying = _text.Length > 0;
            Show();
        }

        void Update()
        {
            if (!IsPlaying) return;
            _shown += charactersPerSecond * Time.deltaTime;
            if (_shown >= _text.Length) Stop();
            else Show();
        }

        /// <summary>Shows the whole line at once.</summary>
        public void Stop()
        {
            if (!IsPlaying) return;
            IsPlaying = false;
            _shown = _text.Length;
            Show();
        }

        void Show()
        {
            Text t = GetComponent<Text>();
            if (t != null) t.text = _text.Substring(0, Math.Min((int)_shown, _text.Length));
        }
    }

    /// <summary>When it starts, replaces its Text's key by the database's text for the current language.</summary>
    public class LocalizeUIText : MonoBehaviour
    {
        void Start()
        {
            Text text = GetComponent<Text>();
            text.text = DialogueManager.GetLocalizedText(text.text);
        }
    }
}
