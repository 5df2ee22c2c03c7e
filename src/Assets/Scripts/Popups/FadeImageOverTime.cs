/*
 * Lerps the attached Image's color from startColor to endColor over duration seconds of scaled
 * time, then disables itself so the fade runs once.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeImageOverTime : MonoBehaviour {
	public float duration = 3;
	public Color startColor;
	public Color endColor;

	private Image image;
	private Color currentColor;
	private float currentTime;
	private bool fadeComplete;
	// Use this for initialization
	void Awake () {
		image = GetComponent<Image>();
	}
	
	// Update is called once per frame
	void Update () {
		if(!fadeComplete){
			image.color = Color.Lerp(startColor, endColor, currentTime/duration);
			currentTime += Time.deltaTime;

			if(currentTime >= duration){
				fadeComplete = true;
				enabled = false;
			}
		}
	}
}
