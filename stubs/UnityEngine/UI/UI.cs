// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, the Canvas and the CanvasGroup):
// components that keep their values and fire their change events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// The listeners of an event. A listener whose target is a scene object follows Instantiate:
    /// the copy of the event calls the copy of the target, as a scene-wired listener does.
    /// </summary>
    public abstract class UnityEventBase
    {
        sealed class Call
        {
            internal Object target;
            internal Delegate action;
        }

        List<Call> _calls = new List<Call>();

        private protected void Add(Delegate d) => _calls.Add(new Call { target = d.Target as Object, action = d });
        private protected void Remove(Delegate d) => _calls.RemoveAll(c => c.action.Equals(d));
        public void RemoveAllListeners() => _calls.Clear();

        private protected IEnumerable<T> Listeners<T>() where T : Delegate
        {
            foreach (Call c in _calls.ToArray())
            {
                if (!ReferenceEquals(c.target, null) && !ReferenceEquals(c.target, c.action.Target))
                    c.action = Delegate.CreateDelegate(c.action.GetType(), c.target, c.action.Method);
                yield return (T)c.action;
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Listeners<UnityAction>()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Listeners<UnityAction<T0>>()) a(arg0); }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : Graphic
    {
        string _text = string.Empty;
        public virtual string text { get => _text; set => _text = value ?? string.Empty; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white };
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    /// <summary>At most one toggle of a group is on: turning one on turns the others off.</summary>
    public class ToggleGroup : MonoBehaviour
    {
        internal List<Toggle> _toggles = new List<Toggle>();

        internal void NotifyToggleOn(Toggle on)
        {
            foreach (Toggle t in _toggles.ToArray())
                if (t != on && t != null) t.isOn = false;
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        ToggleGroup _group;
        bool _isOn;

        public ToggleGroup group
        {
            get => _group;
            set
            {
                _group?._toggles.Remove(this);
                _group = value;
                if (value == null) return;
                value._toggles.Add(this);
                if (_isOn) value.NotifyToggleOn(this);
            }
        }

        public bool isOn
        {
            get => _isOn;
            set
            {
                // Turning a toggle off always takes effect here; in Unity, a toggle in an active
                // group whose allowSwitchOff is false, the default, stays on if it is the group's
                // only toggle that is on.
                if (_isOn == value) return;
                _isOn = value;
                if (value && _group != null) _group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        float _min, _max = 1f, _value;

        public float minValue { get => _min; set { _min = value; Set(_value); } }
        public float maxValue { get => _max; set { _max = value; Set(_value); } }
        /// <summary>Kept between minValue and maxValue; a change fires onValueChanged.</summary>
        public float value { get => _value; set => Set(value); }

        void Set(float v)
        {
            v = Mathf.Clamp(v, _min, _max);
            if (v == _value) return;
            _value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        float _value;
        /// <summary>The scroll position, 0 (bottom) to 1 (top).</summary>
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
    }

    public class ScrollRect : MonoBehaviour
    {
        public Scrollbar verticalScrollbar { get; set; }
    }

    public class InputField : Selectable
    {
        string _text = string.Empty;
        /// <summary>
        /// Setting the text fires no event in this stub, while Unity's InputField fires
        /// onValueChanged when the text changes.
        /// </summary>
        public string text { get => _text; set => _text = value ?? string.Empty; }
    }

    /// <summary>A list of options; captionText shows the one chosen by value.</summary>
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
        }

        int _value;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }

        public int value
        {
            get => _value;
            set
            {
                // The value is clamped and shown, but no change event fires; Unity's Dropdown also
                // fires onValueChanged on a change, and it ignores a set while options is empty.
                _value = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                RefreshShownValue();
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            value = 0;
        }

        public void AddOptions(List<string> texts)
        {
            options.AddRange(texts.Select(t => new OptionData { text = t }));
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = options.Count > 0 ? options[_value].text : string.Empty;
        }
    }
}
