// Stand-in for Unity's UI layout (LayoutGroup, RectOffset, the driven-properties tracker): each
// frame, on the engine's layout step, every active layout group whose children, size or
// properties changed places its children again.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    [Flags]
    public enum DrivenTransformProperties { None = 0, AnchoredPosition = 1, Anchors = 2, SizeDelta = 4 }

    /// <summary>Only marks properties as driven in the editor; nothing to keep here.</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : MonoBehaviour
    {
        static readonly HashSet<LayoutGroup> _groups = new HashSet<LayoutGroup>();

        static LayoutGroup()
        {
            Engine.OnLayout += LayoutAll;
            Engine.OnReset += _groups.Clear;
        }

        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        protected DrivenRectTransformTracker m_Tracker;
        readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        Vector2 m_TotalMin, m_TotalPreferred, m_TotalFlexible;
        string m_Laid;
        bool m_Dirty = true;

        public RectOffset padding { get => m_Padding; set => SetProperty(ref m_Padding, value); }
        protected RectTransform rectTransform => transform as RectTransform;
        /// <summary>The active RectTransform children, collected by CalculateLayoutInputHorizontal.</summary>
        protected List<RectTransform> rectChildren => m_RectChildren;

        public float minWidth => m_TotalMin.x;
        public float preferredWidth => m_TotalPreferred.x;
        public float minHeight => m_TotalMin.y;
        public float preferredHeight => m_TotalPreferred.y;

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            foreach (Transform c in transform)
                if (c is RectTransform rt && c.gameObject.activeInHierarchy) m_RectChildren.Add(rt);
        }
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected virtual void OnEnable()
        {
            _groups.Add(this);
            m_Dirty = true;
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue)) return;
            currentValue = newValue;
            m_Dirty = true;
        }

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMin[axis] = totalMin;
            m_TotalPreferred[axis] = totalPreferred;
            m_TotalFlexible[axis] = totalFlexible;
        }

        /// <summary>Where the children start along an axis: after the left or top padding.</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding) => axis == 0 ? padding.left : padding.top;

        /// <summary>Sizes a child on the axis and places it pos from the left (0) or top (1) edge of this rect.</summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            Rect r = rectTransform.rect;
            Vector2 sd = rect.sizeDelta;
            sd[axis] = size;
            rect.sizeDelta = sd;
            Vector3 p = rect.localPosition;
            if (axis == 0) p.x = r.xMin + pos + size * rect.pivot.x;
            else p.y = r.yMax - pos - size * (1 - rect.pivot.y);
            rect.localPosition = p;
        }

        /// <summary>What the layout depends on: the active children, their order and this rect's size.</summary>
        string Signature()
        {
            Rect r = rectTransform.rect;
            return r.width + "x" + r.height + ":" + string.Join(",", transform.Cast<Transform>()
                .Where(c => c.gameObject.activeInHierarchy).Select(c => c.GetInstanceID()));
        }

        static void LayoutAll()
        {
            _groups.RemoveWhere(g => g == null);
            foreach (LayoutGroup g in _groups.Where(g => g.isActiveAndEnabled).OrderBy(Depth).ToList())
            {
                string s = g.Signature();
                if (!g.m_Dirty && s == g.m_Laid) continue;
                g.m_Dirty = false;
                g.m_Laid = s;
                g.CalculateLayoutInputHorizontal();
                g.SetLayoutHorizontal();
                g.CalculateLayoutInputVertical();
                g.SetLayoutVertical();
            }
        }

        static int Depth(LayoutGroup g)
        {
            int d = 0;
            for (Transform t = g.transform.parent; t != null; t = t.parent) d++;
            return d;
        }
    }
}
