/*
 * While enabled, sets theObject's active state to state each time GameManager raises
 * onGameStarted.
 */
using UnityEngine;

public class EnableObjectOnGameStart : MonoBehaviour
{
	public GameObject theObject;
	public bool state = true;

	private void OnEnable()
	{
		GameManager.onGameStarted += EnableObject;
	}

	private void OnDisable()
	{
		GameManager.onGameStarted -= EnableObject;
	}

	private void EnableObject()
	{
		theObject.SetActive( state );
	}
}
