using System;
using System.Collections;
using UnityEngine;

// Shown when a revived run starts again: after a moment it hands over to the game screen and says so.
public class ReviveStartScreen : MonoBehaviour {
	public static event Action onCompleted;

	const float showDuration = 1.5f;

	void OnEnable() {
		StartCoroutine(Show());
	}

	IEnumerator Show() {
		yield return new WaitForSecondsRealtime(showDuration);

		HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
		if (onCompleted != null) {
			onCompleted();
		}
	}
}
