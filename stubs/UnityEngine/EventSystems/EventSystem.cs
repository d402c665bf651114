// Stand-in for Unity's event system (UnityEngine.EventSystems): the current event system, the
// selection, pointer event data, the handler interfaces, and a raycast that finds the UI graphics
// under a screen point (screen-space canvases, where world x/y are screen pixels).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem()
        {
            Engine.OnReset += () => current = null;
        }

        /// <summary>The last enabled event system.</summary>
        public static EventSystem current { get; set; }

        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>
        /// The active graphics that take raycasts and whose rect contains the position, topmost
        /// (last drawn) first; a CanvasGroup that does not block raycasts hides its graphics.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            var hits = Engine.SceneObjects().Where(g => g.transform.parent == null)
                .SelectMany(root => Engine.Descendants(root, false))
                .SelectMany(go => go.GetComponents<Graphic>())
                .Where(g => Hit(g, eventData.position))
                .Select(g => new RaycastResult { gameObject = g.gameObject });
            raycastResults.AddRange(hits.Reverse());
        }

        static bool Hit(Graphic g, Vector2 p)
        {
            var rt = g.transform as RectTransform;
            Canvas c = g.canvas;
            if (!g.raycastTarget || !g.isActiveAndEnabled || rt == null || c == null || c.renderMode == RenderMode.WorldSpace)
                return false;
            for (Transform t = rt; t != null; t = t.parent)
            {
                CanvasGroup cg = t.GetComponent<CanvasGroup>();
                if (cg != null && !cg.blocksRaycasts) return false;
            }
            Rect r = rt.rect;
            Vector3 pos = rt.position, s = rt.lossyScale;
            float x0 = pos.x + r.xMin * s.x, x1 = pos.x + r.xMax * s.x, y0 = pos.y + r.yMin * s.y, y1 = pos.y + r.yMax * s.y;
            return p.x >= Mathf.Min(x0, x1) && p.x <= Mathf.Max(x0, x1) && p.y >= Mathf.Min(y0, y1) && p.y <= Mathf.Max(y0, y1);
        }

        void OnEnable()
        {
            current = this;
        }

        void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}
