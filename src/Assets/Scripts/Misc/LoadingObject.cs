/*
 * Keeps this object alive across scene loads, then unsubscribes and destroys it once the scene
 * with build index 2 loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingObject : MonoBehaviour 
{
	void Awake () {
		GameObject.DontDestroyOnLoad( this.gameObject );
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		const int release = 2;
		if (scene.buildIndex == release)
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			GameObject.Destroy(this.gameObject);
		}
	}
}
