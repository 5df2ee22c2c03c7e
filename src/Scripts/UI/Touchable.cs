/*
 * Stores a touch identifier on a GameObject for other scripts to read.
 */
using UnityEngine;

public class Touchable : MonoBehaviour
{
	public int touchID;
}
