// Stand-in for the Unity engine (UnityEngine.UI): Selectable with its navigation, Navigation, Button.
// Written from the callers in src/. Selection and clicks are real; the selection's look is not drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Selectable answers a directional move in one of two ways. In Explicit mode it returns the
    /// Navigation's target. In Horizontal, Vertical or Automatic mode it scores every other
    /// interactable selectable from a point on its own rect edge. OnMove then sets the event's
    /// selected object. Pointer-down selects the object through the EventSystem, and Button invokes
    /// onClick on a left click or on submit while it is active and interactable.
    /// </summary>
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        Navigation navigationValue = new Navigation { mode = Navigation.Mode.Automatic };
        Graphic targetGraphicValue;

        public bool interactable { get; set; } = true;
        public Navigation navigation { get { return navigationValue; } set { navigationValue = value; } }
        public Transition transition { get; set; } = Transition.ColorTint;

        // The target graphic is, as the editor sets it, the Graphic on the selectable's own object unless set.
        public Image image
        {
            get
            {
                if (targetGraphicValue == null) targetGraphicValue = GetComponent<Graphic>();
                return targetGraphicValue as Image;
            }
            set { targetGraphicValue = value; }
        }

        // Interactable unless switched off, or an enabled CanvasGroup above it is not interactable.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Walks up through every ancestor, unlike Unity, which stops at a CanvasGroup whose
            // ignoreParentGroups is set.
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.interactable) return false;
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // The nearest interactable selectable in a direction, scored as Unity does: along the direction, over distance squared.
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, localDir));
            float maxScore = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (Selectable sel in FindObjectsOfType<Selectable>())
            {
                if (sel == this) continue;
                if (!sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                var selRect = sel.transform as RectTransform;
                Vector3 selCenter = selRect != null ? RectCenter(selRect.rect) : Vector3.zero;
                Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;
                float dot = Vector3.Dot(dir, myVector);
                if (dot <= 0) continue;
                float score = dot / myVector.sqrMagnitude;
                if (score > maxScore)
                {
                    maxScore = score;
                    bestPick = sel;
                }
            }
            return bestPick;
        }

        static Vector3 RectCenter(Rect r) { return new Vector3(r.x + r.width * 0.5f, r.y + r.height * 0.5f, 0f); }

        static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return Vector3.zero;
            if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            Rect r = rect.rect;
            Vector3 c = RectCenter(r);
            return new Vector3(c.x + r.width * dir.x * 0.5f, c.y + r.height * dir.y * 0.5f, 0f);
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            if (navigationValue.mode == Navigation.Mode.Explicit) return navigationValue.selectOnLeft;
            if ((navigationValue.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.left);
            return null;
        }

        public virtual Selectable FindSelectableOnRight()
        {
            if (navigationValue.mode == Navigation.Mode.Explicit) return navigationValue.selectOnRight;
            if ((navigationValue.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * Vector3.right);
            return null;
        }

        public virtual Selectable FindSelectableOnUp()
        {
            if (navigationValue.mode == Navigation.Mode.Explicit) return navigationValue.selectOnUp;
            if ((navigationValue.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.up);
            return null;
        }

        public virtual Selectable FindSelectableOnDown()
        {
            if (navigationValue.mode == Navigation.Mode.Explicit) return navigationValue.selectOnDown;
            if ((navigationValue.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * Vector3.down);
            return null;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
        }

        // Pressing a selectable selects it.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigationValue.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        // Selecting only changes how the selectable looks, which is not drawn.
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent onClickValue = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return onClickValue; } set { onClickValue = value; } }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClickValue.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }
}
