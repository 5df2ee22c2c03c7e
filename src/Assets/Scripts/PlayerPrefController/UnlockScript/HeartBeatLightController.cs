/*
 * Drives a pulsing light and a global shader tint during slow-time mode. Update tracks entering
 * and leaving slowTimeMode through the on flag. On entry it starts the animator with Reset; on
 * exit it stops it and restores the light and a white globalColor. Flash fires Flash or Explode
 * depending on the mode.
 */
using UnityEngine;

public class HeartBeatLightController : MonoBehaviour {

	public static HeartBeatLightController instance;
	 
	[System.NonSerialized] public Animator lightAnimator;
	private Light light;
	private Color originalColor;
	float originalIntensity;

	bool on;

	void Start () {
		instance = this;
		lightAnimator = GetComponent<Animator>();
		lightAnimator.enabled = false;
		light = GetComponent<Light>();
		originalColor = light.color;
		light.intensity = ThemeInfo.current.lightIntensity;
		originalIntensity = ThemeInfo.current.lightIntensity;
	}
	
	public void Flash()
	{
		lightAnimator.enabled = true;
		if( TimeScaleController.instance.slowTimeMode )
		{
			lightAnimator.SetTrigger("Flash");
		}
		else
		{
			lightAnimator.SetTrigger("Explode");
		}
	}

	void Update () {
		
		if( TimeScaleController.instance.slowTimeMode && on == false )
		{
			lightAnimator.enabled = true;
			lightAnimator.SetTrigger("Reset");
			on = true;
		}
		else if( TimeScaleController.instance.slowTimeMode == false && on == true )
		{
			lightAnimator.SetTrigger("Stop");
			on = false;
			lightAnimator.enabled = false;
			light.color = originalColor;
			light.intensity = originalIntensity;
			Shader.SetGlobalColor("globalColor", Color.white );
		}

		if( on == true )
		{
			// Intensity ratio times the theme scale, floored at originalIntensity: intensity 3,
			// original 1 and scale 0.5 give 1.5.
			float multiplier =  light.intensity / originalIntensity * ThemeInfo.current.slowTimeIntensityScale;
			if( multiplier < originalIntensity )
			multiplier = originalIntensity;

			Shader.SetGlobalColor( "globalColor", light.color * multiplier ); 
		}
	}
}
