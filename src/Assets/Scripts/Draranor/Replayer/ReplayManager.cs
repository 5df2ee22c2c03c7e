/*
 * Static entry point for recording state and the replay UI. The RectTransform overload of ShowUI
 * turns an on-screen anchor into a position and size given as fractions of the screen.
 */
using UnityEngine;
using System;

public class ReplayManager : MonoBehaviour
{
	private static ReplayManager instance;
	
	public static bool canRecord { get; private set; }
	public static bool isRecording { get; private set; }
	public static bool hasRecording { get; private set; }

	public static bool IsStarting()
	{
		return false;
	}

	public static void Init()
	{
	}

	public static void StartRecording(bool enableMic = false)
	{
	}

	public static void StopRecording()
	{
	}

	public static void ShowUI(RectTransform anchor, Action callback = null)
	{
		Vector3 inv_res = new Vector3(1.0f / Screen.width, 1.0f / Screen.height, 0.0f);
		Vector3[] corners = new Vector3[4];
		anchor.GetWorldCorners(corners);
		// Only the bottom-left and top-right corners are used; on a 1920x1080 screen, (960,540)
		// becomes (0.5,0.5), and the zero z drops depth.
		corners[0].Scale(inv_res);
		corners[2].Scale(inv_res);
		ShowUI(corners[0], corners[2] - corners[0], callback);
	}

	public static void ShowUI(Vector3 anchorPos, Vector3 anchorSize, Action callback = null)
	{
   }

	public static void Discard()
	{
	}
}
