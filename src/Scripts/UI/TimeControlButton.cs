/*
 * Turns pointer presses on a UI element into static slow or fast press and release events, picked
 * by the direction set on each instance. Listeners subscribe to the static events, so all buttons
 * of one direction share the same subscribers. The press state is tracked so that a button
 * disabled while held still raises its release event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TimeControlButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Direction direction;

    public enum Direction
    {
        Slow,
        Fast
    };

    public delegate void SlowButtonDown();
    public delegate void SlowButtonUp();
    public delegate void FastButtonDown();
    public delegate void FastButtonUp();
    /// <summary>
    /// Static events are raised with a null check, so a press with no subscribers does nothing.
    /// </summary>
    public static event SlowButtonDown onSlowButtonDown;
    public static event SlowButtonUp onSlowButtonUp;
    public static event FastButtonDown onFastButtonDown;
    public static event FastButtonUp onFastButtonUp;

    /// <summary>
    /// Set on pointer down and cleared on pointer up. OnDisable reads it to send a release that the
    /// pointer will never deliver.
    /// </summary>
    private bool buttonDown = false;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (direction == Direction.Slow)
        {
            if (onSlowButtonDown != null)
                onSlowButtonDown();
        }
        else if (direction == Direction.Fast)
        {
            if (onFastButtonDown != null)
                onFastButtonDown();
        }

        buttonDown = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (direction == Direction.Slow)
        {
            if (onSlowButtonUp != null)
                onSlowButtonUp();
        }
        else if (direction == Direction.Fast)
        {
            if (onFastButtonUp != null)
                onFastButtonUp();
        }
        buttonDown = false;
    }

    /// <summary>
    /// Sends the matching release only if the button was still held, so listeners are not left
    /// waiting for a pointer-up.
    /// </summary>
    void OnDisable()
    {
        if (buttonDown)
        {
            if (direction == Direction.Slow)
            {
                if (onSlowButtonUp != null)
                    onSlowButtonUp();
            }
            else if (direction == Direction.Fast)
            {
                if (onFastButtonUp != null)
                    onFastButtonUp();
            }
            buttonDown = false;
        }
    }

}
