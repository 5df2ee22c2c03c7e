using UnityEngine;
using UnityEngine.EventSystems;

// The EventSystem's input module for gamepads and remotes: the Gamepad sets which axes, keys and submit button the
// connected device uses; the module turns them into move and submit events on the selected object.
public class DraranorStandaloneInputModule : StandaloneInputModule
{
    // Turns a device's axis pair (x right, y up) into a direction; a device with no logic of its own uses the deadzone.
    public delegate MoveDirection CustomDirectionLogic(Vector2 axis);

    /// <summary>
    /// Flips y of the first pair (the base module's horizontalAxis and verticalAxis). The *2 fields
    /// form a second pair, read only when the first gives no direction.
    /// </summary>
    public bool verticalAxisInvert;
    public string horizontalAxis2;
    public string verticalAxis2;
    public bool verticalAxis2Invert;

    // Key codes of the direction buttons in Gamepad.Button order: up, down, left, right.
    public KeyCode[] navigationPad;
    public CustomDirectionLogic axis1Logic;
    public CustomDirectionLogic axis2Logic;
    /// <summary>
    /// Minimum stick magnitude when no custom logic is set. For example, (0.2, 0.1) has magnitude
    /// about 0.22 and is ignored.
    /// </summary>
    public float DEADZONE = 0.25f;
    public KeyCode submitButtonKC = KeyCode.None;

    MoveDirection lastAxisDirection = MoveDirection.None;
    bool mouseDisabled;
    Vector3 mousePositionWhenDisabled;

    // --------------------------------------------------------------------------
    // Stops the mouse from taking the selection away until it is moved or pressed again.
    public void DisableMouse()
    {
        mouseDisabled = true;
        mousePositionWhenDisabled = Input.mousePosition;
    }

    // --------------------------------------------------------------------------
    // Sends the selected object its select event again, so it shows as highlighted.
    public void HighlightSelected()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null || eventSystem.currentSelectedGameObject == null)
        {
            return;
        }
        ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, new BaseEventData(eventSystem), ExecuteEvents.selectHandler);
    }

    // --------------------------------------------------------------------------
    void Update()
    {
        EventSystem eventSystem = EventSystem.current;
        if (eventSystem == null)
        {
            return;
        }

        // The mouse is handled even with nothing selected. Moves and submit need a selection, and
        // lastAxisDirection is not updated without one.
        ProcessMouse(eventSystem);

        GameObject selected = eventSystem.currentSelectedGameObject;
        if (selected == null)
        {
            return;
        }

        MoveDirection direction = GetPadDirection();
        MoveDirection axisDirection = GetAxisDirection();
        // An axis moves once each time it leaves the centre; the pad moves on each press.
        if (direction == MoveDirection.None && axisDirection != lastAxisDirection)
        {
            direction = axisDirection;
        }
        lastAxisDirection = axisDirection;

        if (direction != MoveDirection.None)
        {
            AxisEventData axisData = new AxisEventData(eventSystem);
            axisData.moveDir = direction;
            ExecuteEvents.Execute(selected, axisData, ExecuteEvents.moveHandler);
            // Re-read so submit goes to the object the move just selected.
            selected = eventSystem.currentSelectedGameObject;
        }

        if (submitButtonKC != KeyCode.None && Input.GetKeyDown(submitButtonKC))
        {
            ExecuteEvents.Execute(selected, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
        }
    }

    // --------------------------------------------------------------------------
    // A mouse press that no gamepad disabled lands on no selectable here, so it clears the selection as Unity's does.
    void ProcessMouse(EventSystem eventSystem)
    {
        if (mouseDisabled)
        {
            // The mouse stays ignored while it neither moves nor gets a left press. Either
            // re-enables it, and that same press then clears the selection.
            if (Input.mousePosition == mousePositionWhenDisabled && !Input.GetMouseButtonDown(0))
            {
                return;
            }
            mouseDisabled = false;
        }
        if (Input.GetMouseButtonDown(0))
        {
            eventSystem.SetSelectedGameObject(null);
        }
    }

    // --------------------------------------------------------------------------
    MoveDirection GetPadDirection()
    {
        // With fewer than four keys the pad is ignored. When several keys go down together, up
        // wins, then down, left, right.
        if (navigationPad == null || navigationPad.Length < 4)
        {
            return MoveDirection.None;
        }
        if (Input.GetKeyDown(navigationPad[0])) return MoveDirection.Up;
        if (Input.GetKeyDown(navigationPad[1])) return MoveDirection.Down;
        if (Input.GetKeyDown(navigationPad[2])) return MoveDirection.Left;
        if (Input.GetKeyDown(navigationPad[3])) return MoveDirection.Right;
        return MoveDirection.None;
    }

    // --------------------------------------------------------------------------
    MoveDirection GetAxisDirection()
    {
        MoveDirection direction = GetDirection(horizontalAxis, verticalAxis, verticalAxisInvert, axis1Logic);
        if (direction == MoveDirection.None)
        {
            direction = GetDirection(horizontalAxis2, verticalAxis2, verticalAxis2Invert, axis2Logic);
        }
        return direction;
    }

    MoveDirection GetDirection(string xAxis, string yAxis, bool invertY, CustomDirectionLogic logic)
    {
        Vector2 axis = new Vector2(
            string.IsNullOrEmpty(xAxis) ? 0.0f : Input.GetAxis(xAxis),
            string.IsNullOrEmpty(yAxis) ? 0.0f : Input.GetAxis(yAxis));
        // Inverted before custom logic runs, so the logic always sees y as up.
        if (invertY)
        {
            axis.y = -axis.y;
        }

        if (logic != null)
        {
            return logic(axis);
        }

        if (axis.magnitude < DEADZONE)
        {
            return MoveDirection.None;
        }
        // Ties go vertical, so (0.5, 0.5) gives Up.
        if (Mathf.Abs(axis.x) > Mathf.Abs(axis.y))
        {
            return axis.x > 0 ? MoveDirection.Right : MoveDirection.Left;
        }
        return axis.y > 0 ? MoveDirection.Up : MoveDirection.Down;
    }
}
