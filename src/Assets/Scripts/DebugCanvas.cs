/*
 * Shows two static text lines with their colors in the first two child Text labels each
 * LateUpdate. When the clear flags are set, Update blanks the lines every frame, so writers must
 * set them again each frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class DebugCanvas : MonoBehaviour
{
	public static string line1;
	public static Color color1 = Color.white;
	public bool clear1OnUpdate = true;

	public static string line2;
	public static Color color2 = Color.white;
	public bool clear2OnUpdate = true;

	Text[] labels;

	void Awake()
	{
		labels = GetComponentsInChildren<Text>();
	}

	void Update()
	{
		if (clear1OnUpdate)
			line1 = String.Empty;
		if (clear2OnUpdate)
			line2 = String.Empty;
	}

	void LateUpdate()
	{
		labels[0].color = color1;
		labels[0].text = line1;

		labels[1].color = color2;
		labels[1].text = line2;
	}


}
