/*
 * Compares the screen size with the last one seen, in the editor too. Only on a change, it
 * activates portrait objects when width is less than height, landscape objects otherwise, and
 * deactivates the other group. A square screen counts as landscape.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EnableObjectOnOrientation : MonoBehaviour
{
	public GameObject[] portraitObjects;
	public GameObject[] landscapeObjects;

	private Vector2 lastScreenRect = Vector2.zero;

	private void LateUpdate()
	{
		Vector2 cachedScreenRect = new Vector2( Screen.width, Screen.height );
		if ( cachedScreenRect != lastScreenRect )
		{
			lastScreenRect = cachedScreenRect;
			bool portrait = cachedScreenRect.x < cachedScreenRect.y;
			if ( portraitObjects != null )
			{
				for ( int i = 0; i < portraitObjects.Length; i++ )
					portraitObjects[i].SetActive( portrait );
			}
			if ( landscapeObjects != null )
			{
				for ( int i = 0; i < landscapeObjects.Length; i++ )
					landscapeObjects[i].SetActive( !portrait );
			}
		}
	}
}
