/*
 * On start it unloads unused assets, forces a garbage collection, then loads build index 1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BridgeScene : MonoBehaviour 
{
	private void Start()
	{
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        SceneManager.LoadScene(1);
	}
}
