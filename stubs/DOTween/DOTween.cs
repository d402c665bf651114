// Stand-in for the tweening library (namespace DG.Tweening): tweens and sequences that advance on
// the engine clock (Engine.OnTick), ease, honour a delay, run OnComplete at their end (not when
// killed) and die with their target.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>Easing curves; a tween without SetEase uses OutQuad.</summary>
    public enum Ease { Linear, OutQuad, InSine, OutSine, InOutSine, OutBack, OutBounce }

    public abstract class Tween
    {
        internal float _delay;
        internal Ease _ease = Ease.OutQuad;
        internal TweenCallback _onComplete;
        internal bool _complete, _killed;
        internal readonly int _born = Time.frameCount;

        internal Tween() { DOTween.Add(this); }

        /// <summary>Advances by dt seconds; returns the time left over once the tween has ended
        /// (OnComplete run), or -1 while it runs.</summary>
        internal float Advance(float dt)
        {
            if (_complete || _killed) return dt;
            if (_delay > 0f)
            {
                float d = Math.Min(_delay, dt);
                _delay -= d;
                dt -= d;
                if (_delay > 1e-5f) return -1f;
            }
            float left = Step(dt);
            if (left >= 0f && !_killed)
            {
                _complete = true;
                _onComplete?.Invoke();
            }
            return _killed ? -1f : left;
        }

        internal abstract float Step(float dt);

        /// <summary>A yield instruction that waits until the tween has completed or been killed.</summary>
        public CustomYieldInstruction WaitForCompletion() => new Completion(this);

        sealed class Completion : CustomYieldInstruction
        {
            readonly Tween _tween;
            public Completion(Tween tween) { _tween = tween; }
            public override bool keepWaiting => !_tween._complete && !_tween._killed;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return (float)(1 - Math.Cos(t * Math.PI)) / 2f;
                case Ease.OutBack:
                    float u = t - 1f;
                    return 1f + u * u * (2.70158f * u + 1.70158f);
                case Ease.OutBounce:
                    if (t < 1f / 2.75f) return 7.5625f * t * t;
                    if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    /// <summary>A tween of one value over a duration; without a target it is a plain wait (a
    /// sequence's interval or callback).</summary>
    public sealed class Tweener : Tween
    {
        internal readonly Object _target;
        readonly float _duration;
        readonly Func<Action<float>> _start;
        Action<float> _apply;
        float _elapsed;

        /// <summary>start is called when the tween starts (after its delay): it reads the start
        /// value and returns what applies an eased progress (0 = start, 1 = end).</summary>
        internal Tweener(Object target, float duration, Func<Action<float>> start)
        {
            _target = target;
            _duration = duration;
            _start = start;
        }

        internal override float Step(float dt)
        {
            if (!ReferenceEquals(_target, null) && !_target)
            {
                _killed = true;
                return -1f;
            }
            if (_apply == null && _start != null) _apply = _start();
            _elapsed += dt;
            bool end = _elapsed >= _duration - 1e-5f;
            _apply?.Invoke(end ? 1f : Evaluate(_ease, _elapsed / _duration));
            return end ? Math.Max(0f, _elapsed - _duration) : -1f;
        }
    }

    /// <summary>Runs its appended tweens, intervals and callbacks one after the other.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<Tween> _steps = new List<Tween>();
        int _index;

        internal Sequence() { }

        public Sequence Append(Tween t)
        {
            DOTween.Remove(t);
            _steps.Add(t);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => Append(new Tweener(null, 0f, null) { _onComplete = callback });

        public Sequence AppendInterval(float interval) => Append(new Tweener(null, interval, null));

        /// <summary>
        /// A sequence's own ease is never used here, so SetEase on a sequence has no effect in this
        /// stub, unlike DOTween, which eases the whole sequence's timeline.
        /// </summary>
        internal override float Step(float dt)
        {
            for (; _index < _steps.Count; _index++)
            {
                Tween step = _steps[_index];
                dt = step.Advance(dt);
                if (step._killed) _killed = true;
                if (dt < 0f) return -1f;
            }
            return dt;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween()
        {
            Engine.OnTick += Update;
            Engine.OnReset += _tweens.Clear;
        }

        public static Sequence Sequence() => new Sequence();

        internal static void Add(Tween t) => _tweens.Add(t);
        internal static void Remove(Tween t) => _tweens.Remove(t);

        /// <summary>Kills the running tweens of a target, without their OnComplete.</summary>
        internal static void Kill(Object target)
        {
            foreach (Tween t in _tweens)
                if (t is Tweener w && ReferenceEquals(w._target, target)) t._killed = true;
        }

        /// <summary>Once a frame: every running tween not made in this frame advances by the frame's time.</summary>
        static void Update()
        {
            foreach (Tween t in _tweens.ToArray())
            {
                if (t._born == Time.frameCount || !_tweens.Contains(t)) continue;
                try { t.Advance(Time.deltaTime); }
                catch (Exception e)
                {
                    t._killed = true;
                    Debug.LogException(e);
                }
                if (t._complete || t._killed) _tweens.Remove(t);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t._ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t._delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t._onComplete = action; return t; }
    }

    /// <summary>The DO* shortcuts on components.</summary>
    public static class ShortcutExtensions
    {
        static Tweener To(Object target, float duration, Func<Action<float>> start) => new Tweener(target, duration, start);

        /// <summary>
        /// Returns nothing in this stub, unlike DOTween, whose DOKill returns the number of tweens
        /// it killed and takes an optional flag to complete them first.
        /// </summary>
        public static void DOKill(this Component target) => DOTween.Kill(target);

        static float Lerp(float a, float b, float p) => a + (b - a) * p;
        static Vector2 Lerp(Vector2 a, Vector2 b, float p) => a + (b - a) * p;
        static Vector3 Snap(Vector3 v, bool snapping) =>
            snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            To(target, duration, () => { float a = target.alpha; return p => target.alpha = Lerp(a, endValue, p); });

        /// <summary>Fades an Image's or a Text's colour alpha.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            To(target, duration, () =>
            {
                float a = target.color.a;
                return p => { Color c = target.color; c.a = Lerp(a, endValue, p); target.color = c; };
            });

        public static Tweener DOValue(this Slider target, float endValue, float duration) =>
            To(target, duration, () => { float v = target.value; return p => target.value = Lerp(v, endValue, p); });

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => { Vector3 v = target.position; return p => target.position = Vector3.LerpUnclamped(v, endValue, p); });

        public static Tweener DOMoveX(this Transform target, float endValue, float duration) =>
            To(target, duration, () =>
            {
                float x = target.position.x;
                return p => { Vector3 v = target.position; v.x = Lerp(x, endValue, p); target.position = v; };
            });

        public static Tweener DOMoveY(this Transform target, float endValue, float duration) =>
            To(target, duration, () =>
            {
                float y = target.position.y;
                return p => { Vector3 v = target.position; v.y = Lerp(y, endValue, p); target.position = v; };
            });

        /// <summary>snapping rounds the position to whole units at every step.</summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            To(target, duration, () =>
            {
                Vector3 v = target.localPosition;
                return p => target.localPosition = Snap(Vector3.LerpUnclamped(v, endValue, p), snapping);
            });

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            To(target, duration, () =>
            {
                float y = target.localPosition.y;
                return p => { Vector3 v = target.localPosition; v.y = Lerp(y, endValue, p); target.localPosition = v; };
            });

        /// <summary>Turns the local rotation to the given Euler angles the short way.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () =>
            {
                Quaternion from = target.localRotation, to = Quaternion.Euler(endValue);
                return p => target.localRotation = Quaternion.SlerpUnclamped(from, to, p);
            });

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            To(target, duration, () => { Vector3 s = target.localScale; return p => target.localScale = Vector3.LerpUnclamped(s, endValue, p); });

        /// <summary>Swings the scale by punch and back, vibrato times, the back swings scaled by
        /// elasticity (0..1), fading out to the start scale at the end.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            // vibrato and elasticity must be passed in this stub, unlike DOTween, where they
            // default to 10 and 1.
            Tweener t = To(target, duration, () =>
            {
                Vector3 s = target.localScale;
                return p =>
                {
                    float wave = (float)Math.Sin(p * Math.PI * (2 * vibrato + 1));
                    if (wave < 0f) wave *= elasticity;
                    target.localScale = s + punch * (wave * (1f - p));
                };
            });
            t._ease = Ease.Linear;
            return t;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            To(target, duration, () => { Vector2 v = target.anchoredPosition; return p => target.anchoredPosition = Lerp(v, endValue, p); });

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            To(target, duration, () =>
            {
                Vector2 v = target.sizeDelta;
                return p => target.sizeDelta = Snap(Lerp(v, endValue, p), snapping);
            });
    }
}
