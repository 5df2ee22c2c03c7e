using UnityEngine;

// The camera that screenshot mode looks through: other objects attach themselves to it.
public class ScreenShotCameraController : MonoBehaviour
{
	public static Transform camXForm;

	void Awake()
	{
		camXForm = transform;
	}

	void OnDestroy()
	{
		if (camXForm == transform)
			camXForm = null;
	}
}
