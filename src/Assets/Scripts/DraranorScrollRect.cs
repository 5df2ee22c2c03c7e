/*
 * Extends the UI scroll rect so that event-system move events and the gamepad d-pad and left stick
 * scroll the content each frame. OnMove adds to a per-axis speed, and Update applies that speed to
 * the normalized position and then decays it. Clicking or starting a drag selects this object,
 * which makes it the target of move events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraranorScrollRect : ScrollRect, IMoveHandler, IPointerClickHandler {

	const float speedMultiplier = 0.1f;
	float xSpeed;
	float ySpeed;
	float hPos;
	float vPos;

	void IMoveHandler.OnMove (AxisEventData e) {
		if (horizontal) {
			// Each move step adds the current speed magnitude plus 0.1, so repeated presses
			// accelerate: from 0, a step of +1 gives 0.1, and the next gives 0.1 + 0.2 = 0.3.
			xSpeed += e.moveVector.x * (Mathf.Abs(xSpeed) + speedMultiplier);
		}
		if (vertical) {
			ySpeed += e.moveVector.y * (Mathf.Abs(ySpeed) + speedMultiplier);
		}
	}

	void Update () {
		if (horizontal) {
			hPos = horizontalNormalizedPosition + xSpeed * speedMultiplier;
			// A lerp by 0.1 toward zero keeps 90% of the speed each frame, so a speed of 0.3
			// becomes 0.27.
			xSpeed = Mathf.Lerp(xSpeed, 0, speedMultiplier);
			if (movementType == MovementType.Clamped) {
				hPos = Mathf.Clamp01(hPos);
			}
			const float JoystickSensitivity = 0.0175f;
			float dPadAndJoystickX = (Gamepad.GetAxis(Gamepad.Axis.D_PAD_X) * 0.75f +
									  Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X)) *
				JoystickSensitivity;
			if (Mathf.Abs(dPadAndJoystickX) > 0.01f) {
				hPos += dPadAndJoystickX;
			}
		}
		if (vertical) {
			vPos = verticalNormalizedPosition + ySpeed * speedMultiplier;
			ySpeed = Mathf.Lerp(ySpeed, 0, speedMultiplier);
			if (movementType == MovementType.Clamped) {
				vPos = Mathf.Clamp01(vPos);
			}
			const float JoystickSensitivity = 0.0175f;
			float dPadAndJoystickY = (Gamepad.GetAxis(Gamepad.Axis.D_PAD_Y) * 0.75f +
									  Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_Y)) *
				JoystickSensitivity;
			if (Mathf.Abs(dPadAndJoystickY) > 0.01f) {
				vPos += dPadAndJoystickY;
			}
		}
		normalizedPosition = new Vector2(hPos, vPos);
	}

	public void OnPointerClick(PointerEventData e) {
		EventSystem.current.SetSelectedGameObject(gameObject);
	}

	public override void OnBeginDrag(PointerEventData eventData) {
		EventSystem.current.SetSelectedGameObject(gameObject);
		base.OnBeginDrag(eventData);
	}
}
