using UnityEngine;

public static class RectTransformExtension
{
	/// <summary>
	/// Position of a world point, as the camera sees it, in the local space of this canvas rect
	/// (relative to its pivot, as InverseTransformPoint on the canvas gives it).
	/// </summary>
	public static Vector3 WorldToCanvasPosition(this RectTransform canvas, Camera camera, Vector3 position)
	{
		// 0..1 across the camera's view, (0, 0) lower left
		Vector3 viewport = camera.WorldToViewportPoint(position);
		Vector2 size = canvas.sizeDelta;

		// With pivot 0.5 and size 800x600, viewport (1, 1) gives (400, 300) and the centre gives
		// (0, 0). Depth is dropped.
		return new Vector3(viewport.x * size.x - size.x * canvas.pivot.x, viewport.y * size.y - size.y * canvas.pivot.y, 0);
	}
}
