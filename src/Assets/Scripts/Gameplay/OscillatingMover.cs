/*
 * Moves this object's height or uniform scale along a sine wave of scaled or unscaled time, in
 * world or local space, plus posOffset. Start applies the first value at once, and LateUpdate
 * recomputes it every frame.
 */
using UnityEngine;

public class OscillatingMover : MonoBehaviour {
	public float speed = 1.0f;
	public float height = 1.0f;
    public float phase = 0;
    public bool useUnscaledTime = true;

    /// Extra Settings
    public Vector3 posOffset;
    public bool applyToScale;
    public bool useLocalSpace = false;
    public bool randomPhase = false;

    // Private
    Transform xForm;

	void Start() {
        xForm = transform;
        // Initial Transform
        float scaledTime = 0f;
        if(useUnscaledTime) {
            // Speed 1 gives one full cycle every 2 seconds, because the angle is (time × speed +
            // phase) × π; a phase of 0.5 shifts the wave by a quarter cycle.
            scaledTime = ((Time.unscaledTime * speed) + phase) * Mathf.PI;
        }
        else {
            scaledTime = ((Time.time * speed) + phase) * Mathf.PI;
        }

        if(applyToScale) {
            // Sine times height / 2 spans -height/2 to height/2, so height 2 gives -1 to 1; for
            // scale, all three axes get this value before posOffset is added.
            float yPos = Mathf.Sin(scaledTime) * height / 2;
            xForm.localScale = new Vector3(yPos, yPos, yPos) + posOffset;
        }
        else {
            float yPos = Mathf.Sin(scaledTime) * height / 2;
            if(useLocalSpace) {
                xForm.localPosition = new Vector3(xForm.localPosition.x, yPos, xForm.localPosition.z) + posOffset;
            }
            else {
                xForm.position = new Vector3(xForm.position.x, yPos, xForm.position.z) + posOffset;
            }
        }

        // The random phase is picked after the first placement, so it takes effect from the first
        // LateUpdate.
        if(randomPhase) {
            phase = Random.Range(0.0f, 1.0f);
        }
	}

	void LateUpdate() {
        float scaledTime = 0f;
        if(useUnscaledTime) {
            scaledTime = ((Time.unscaledTime * speed) + phase) * Mathf.PI;
        }
        else {
            scaledTime = ((Time.time * speed) + phase) * Mathf.PI;
        }

        if(applyToScale) {
            float yPos = Mathf.Sin(scaledTime) * height / 2;
            xForm.localScale = new Vector3(yPos, yPos, yPos) + posOffset;
        }
        else {
            float yPos = Mathf.Sin(scaledTime) * height / 2;
            if(useLocalSpace) {
                xForm.localPosition = new Vector3(xForm.localPosition.x, yPos, xForm.localPosition.z) + posOffset;
            }
            else {
                xForm.position = new Vector3(xForm.position.x, yPos, xForm.position.z) + posOffset;
            }
        }
    }
}
