// Stand-in for the Unity engine (UnityEngine.UI): ScrollRect, LayoutGroup, GridLayoutGroup. Written from the callers
// in src/. ScrollRect moves its content for real (normalized position, dragging); layout groups keep their settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// ScrollRect rests on GetBounds, which measures the view and the content along one axis in the
    /// view's local space. The normalized positions are read and written through those bounds. A
    /// left-button drag moves the content's anchoredPosition by the pointer's travel, and
    /// DragOffset pulls that back under Clamped or Elastic movement.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        Vector2 pointerStartLocalCursor;
        Vector2 contentStartPosition;
        bool dragging;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;

        RectTransform viewRect { get { return viewport != null ? viewport : (RectTransform)transform; } }

        // The view's and the content's extent along an axis (0 = x, 1 = y), in the view's space. Content smaller than
        // the view counts as the view's size, placed by the content's pivot, as Unity does.
        void GetBounds(int axis, out float viewMin, out float viewMax, out float contentMin, out float contentMax)
        {
            Rect view = viewRect.rect;
            viewMin = axis == 0 ? view.xMin : view.yMin;
            viewMax = axis == 0 ? view.xMax : view.yMax;
            contentMin = viewMin;
            contentMax = viewMax;
            if (content == null) return;
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            contentMin = float.MaxValue;
            contentMax = float.MinValue;
            foreach (Vector3 corner in corners)
            {
                Vector3 p = viewRect.InverseTransformPoint(corner);
                float v = axis == 0 ? p.x : p.y;
                contentMin = Mathf.Min(contentMin, v);
                contentMax = Mathf.Max(contentMax, v);
            }
            float viewSize = viewMax - viewMin, contentSize = contentMax - contentMin;
            float excess = viewSize - contentSize;
            if (excess > 0)
            {
                float center = (contentMin + contentMax) * 0.5f - excess * ((axis == 0 ? content.pivot.x : content.pivot.y) - 0.5f);
                contentMin = center - viewSize * 0.5f;
                contentMax = center + viewSize * 0.5f;
            }
        }

        float GetNormalizedPosition(int axis)
        {
            GetBounds(axis, out float viewMin, out float viewMax, out float contentMin, out float contentMax);
            float viewSize = viewMax - viewMin, contentSize = contentMax - contentMin;
            if (contentSize <= viewSize) return viewMin > contentMin ? 1 : 0;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (content == null) return;
            GetBounds(axis, out float viewMin, out float viewMax, out float contentMin, out float contentMax);
            float hiddenLength = (contentMax - contentMin) - (viewMax - viewMin);
            float contentBoundsMinPosition = viewMin - value * hiddenLength;
            Vector2 anchoredPosition = content.anchoredPosition;
            float current = axis == 0 ? anchoredPosition.x : anchoredPosition.y;
            float newAnchoredPosition = current + contentBoundsMinPosition - contentMin;
            if (Mathf.Abs(current - newAnchoredPosition) > 0.01f)
            {
                if (axis == 0) anchoredPosition.x = newAnchoredPosition;
                else anchoredPosition.y = newAnchoredPosition;
                content.anchoredPosition = anchoredPosition;
            }
        }

        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        // The pointer's place in the view (screen space maps straight onto an overlay canvas).
        Vector2 LocalCursor(PointerEventData eventData) { return viewRect.InverseTransformPoint(eventData.position); }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            pointerStartLocalCursor = LocalCursor(eventData);
            contentStartPosition = content.anchoredPosition;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            Vector2 position = contentStartPosition + (LocalCursor(eventData) - pointerStartLocalCursor);
            Vector2 anchored = content.anchoredPosition;
            position.x = horizontal ? position.x + DragOffset(0, position.x - anchored.x) : anchored.x;
            position.y = vertical ? position.y + DragOffset(1, position.y - anchored.y) : anchored.y;
            content.anchoredPosition = position;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // The content stays where the drag left it, even past the view, unlike Unity, which
            // springs it back or lets it glide on with inertia in LateUpdate.
            dragging = false;
        }

        // How far a move by delta along an axis is pulled back: clamped to the view's edges, or stretched like rubber.
        float DragOffset(int axis, float delta)
        {
            if (movementType == MovementType.Unrestricted) return 0f;
            GetBounds(axis, out float viewMin, out float viewMax, out float contentMin, out float contentMax);
            float minOffset = viewMin - (contentMin + delta);
            float maxOffset = viewMax - (contentMax + delta);
            float offset = 0f;
            if (minOffset < -0.001f) offset = minOffset;
            else if (maxOffset > 0.001f) offset = maxOffset;
            if (movementType == MovementType.Elastic && offset != 0f)
            {
                float viewSize = viewMax - viewMin;
                offset -= (1 - (1 / ((Mathf.Abs(offset) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(offset);
            }
            return offset;
        }
    }

    /// <summary>
    /// Children are never arranged here, unlike Unity, whose layout groups set their children's
    /// positions and sizes during layout rebuilds.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        int constraintCountValue = 2;

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Constraint constraint { get; set; } = Constraint.Flexible;
        public int constraintCount { get { return constraintCountValue; } set { constraintCountValue = Mathf.Max(1, value); } }
    }
}
