/*
 * Plays the splash audio, loads save data, preloads the world, then loads nextScene asynchronously
 * with activation held back until LoadNextScene is called; the object then removes its handler and
 * destroys itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class Splash : MonoBehaviour 
{
	public int nextScene = 1;

	private bool animComplete;
	private AsyncOperation sceneLoad;
	private AudioSource sound;


	private void Awake()
	{
		sound = GetComponentInChildren<AudioSource> ();
		sound.clip = Resources.Load (Global.ResourceRoot + "/SplashAudio") as AudioClip;
		sound.Play ();

		// Survives the load so OnSceneLoaded can still unsubscribe.
		DontDestroyOnLoad (this.gameObject); 

		SceneManager.sceneLoaded += OnSceneLoaded;

	}
	// Use this for initialization
	void Start () 
	{

		GameManager.LoadSaveGame();
		BrakesGlobal.Create();
		GameManager.ConfigureNextScene (true);
		StartCoroutine (LoadScene ());
	}


	void ownAllThings()
	{
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.buildIndex != 0) 
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			Destroy (gameObject);
		}

	}


	public void LoadNextScene()
	{
		SkyboxRenderer.LoadFromResources (-1, false);
		animComplete = true;
		// sceneLoad is still null while preloading runs, so animComplete carries the request
		// instead.
		if (sceneLoad != null)
			sceneLoad.allowSceneActivation = true;
	}

	private IEnumerator LoadScene()
	{
		yield return StartCoroutine (WorldBuilder.PreloadAsync());
		sceneLoad = SceneManager.LoadSceneAsync (nextScene);
		// Activates at once if LoadNextScene already ran during preloading.
		sceneLoad.allowSceneActivation = animComplete; 
	}

}
