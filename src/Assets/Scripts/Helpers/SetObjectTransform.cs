/*
 * Copies this object's position, rotation and scale onto otherObject each LateUpdate, in edit mode
 * as well as in play. It uses RectTransform handling or plain Transform handling depending on
 * whether this object had a RectTransform when it woke. Each setX flag turns on one part of the
 * copy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetObjectTransform : MonoBehaviour
{
    public GameObject otherObject;

    public bool setPosition;
    public bool setRotation;
    public bool setScale;

    private Transform otherXForm;
    private Transform thisXForm;

    private RectTransform otherRect;
    private RectTransform thisRect;

    private bool isCanvasElement;

    private void Awake() {
        isCanvasElement = GetComponent<RectTransform>() != null;
    }

    private void LateUpdate() {
        if (isCanvasElement) {
            SetCanvasElement();

        } else {
            SetTransform();
        }
    }
    
    private void SetTransform() {
        if (!thisXForm || otherXForm) {
            thisXForm = transform;
            otherXForm = otherObject.transform;
        }

        if (setPosition) {
            otherXForm.position = thisXForm.position;
        }

        if (setScale) {
            otherXForm.localScale = thisXForm.localScale;
        }

        if (setRotation) {
            otherXForm.rotation = thisXForm.rotation;
        }
    }

    private void SetCanvasElement() {
        // The RectTransform references are looked up lazily, and again whenever either one is
        // missing.
        if (!thisRect || !otherRect) {
            thisRect = GetComponent<RectTransform>();
            otherRect = otherObject.GetComponent<RectTransform>();
        }

        if (setPosition) {
            // Position alone copies the world position. With scale also set, the anchors, anchored
            // position and size delta are copied instead, so the other element takes the same
            // layout rectangle relative to its parent.
            if (!setScale) {
                otherRect.transform.position = thisRect.transform.position;
            } else {
                otherRect.anchorMax = thisRect.anchorMax;
                otherRect.anchorMin = thisRect.anchorMin;
                otherRect.anchoredPosition = thisRect.anchoredPosition;
                otherRect.sizeDelta = thisRect.sizeDelta; 
            }
        }

        if (setScale) {
            otherRect.transform.localScale = thisRect.transform.localScale;
        }

        if (setRotation) {
            otherRect.eulerAngles = thisRect.eulerAngles;
        }
    }
}
