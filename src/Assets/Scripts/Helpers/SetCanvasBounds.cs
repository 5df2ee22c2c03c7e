/*
 * Stretches panel over an area given in screen pixels and reapplies it only when the area changes;
 * GetSafeArea returns the whole screen.
 */
using UnityEngine;

public class SetCanvasBounds : MonoBehaviour {

	public RectTransform canvas;
	public RectTransform panel;
	Rect lastSafeArea = new Rect (0f, 0f, 0f, 0f);
	
	Rect GetSafeArea()
	{
		float x = 0;
		float y = 0;
		float w = Screen.width;
		float h = Screen.height;
		
		return new Rect (x, y, w, h);
	}
	
	// Use this for initialization
	void Start () {	
	}
	
	void ApplySafeArea(Rect area)
	{
		Vector2 anchorMin = area.position;
		Vector2 anchorMax = area.position + area.size;
		
		// Dividing by the screen size turns pixels into 0–1 anchors, so a full 1080 by 1920 area
		// gives anchors from (0,0) to (1,1).
		anchorMin.x /= Screen.width;
		anchorMin.y /= Screen.height;
		anchorMax.x /= Screen.width;
		anchorMax.y /= Screen.height;
		
		panel.anchorMin = anchorMin;
		panel.anchorMax = anchorMax;
		
		lastSafeArea = area;
	}
	
	// Update is called once per frame
	void Update () {
		Rect safeArea = GetSafeArea();
		
		if (safeArea != lastSafeArea)
			ApplySafeArea (safeArea);
	}
}
