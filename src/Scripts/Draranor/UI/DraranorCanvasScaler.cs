/*
 * Sets a root, non-world-space canvas's scale factor from the square root of the ratio of screen
 * area to reference area. It runs on enable and every frame, in edit mode too.
 */
using UnityEngine;

[RequireComponent(typeof(Canvas))]
[ExecuteInEditMode]
public class DraranorCanvasScaler : MonoBehaviour
{
	private Canvas m_Canvas;
	[Tooltip("The resolution the UI layout is designed for. If the screen resolution is larger, the UI will be scaled up, and if it's smaller, the UI will be scaled down. This is done in accordance with the Screen Match Mode.")]
	public Vector2 referenceResolution = new Vector2(1280f, 720f);

	private Vector2 screenSize;

	private void OnEnable()
	{
		m_Canvas = GetComponent<Canvas>();

		Handle();
	}

	private void Update()
	{
		Handle();
	}

	private void Handle()
	{
		if (m_Canvas == null || !m_Canvas.isRootCanvas || m_Canvas.renderMode == RenderMode.WorldSpace)
			return;

		if (screenSize.x == Screen.width && screenSize.y == Screen.height)
			return;

		float referenceArea = referenceResolution.x * referenceResolution.y;
		float screenArea = Screen.width * Screen.height;
		float areaScale = Mathf.Sqrt(screenArea / referenceArea);
		float scaleFactor;

		// Below the reference area the scale snaps to eighths, and otherwise to quarters; 960x540
		// gives sqrt(0.5625)=0.75, and 1920x1080 gives sqrt(2.25)=1.5.
		if (screenArea < referenceArea)
			scaleFactor = 0.125f * Mathf.Round(8f * areaScale);
		else
			scaleFactor = 0.25f * Mathf.Round(4f * areaScale);

		m_Canvas.scaleFactor = scaleFactor;
	}
}
