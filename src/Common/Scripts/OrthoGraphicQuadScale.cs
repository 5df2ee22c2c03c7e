/*
 * Scales this quad to cover an orthographic camera's view exactly: height is twice
 * orthographicSize and width is height times the screen aspect, e.g. size 5 at 1920x1080 gives 10
 * by about 17.78.
 */
using UnityEngine;

public class OrthoGraphicQuadScale: MonoBehaviour
{
    public Camera myCamera;

    private float lastOrthosSize;

    private void OnEnable()
    {
        UpdateScale();

        GameManager.onOrientationChanged += UpdateScale;
    }

    private void OnDisable()
    {
        GameManager.onOrientationChanged -= UpdateScale;
    }

    private void UpdateScale()
    {
        int width = Screen.width;
        int height = Screen.height;
        float aspectRatio = width / (float)height;

        float h = myCamera.orthographicSize * 2f;
        float w = h * aspectRatio;
        
        transform.localScale = new Vector3(w, h, 1f);
        lastOrthosSize = myCamera.orthographicSize;
    }

    private void LateUpdate()
    {
        // Re-runs only when the camera size changes; changes in screen shape rely on
        // onOrientationChanged.
        if(lastOrthosSize != myCamera.orthographicSize)
        {
            UpdateScale();
        }
    }
}
