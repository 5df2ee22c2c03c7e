/*
 * Controls a full-screen black Image reached through the static instance, fading it and,
 * optionally, the audio listener volume. FadeIn clears the screen from black and FadeOut darkens
 * it. Both first abort any running fade and then run FadeCo, which fires the completion callback
 * once.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Fader : MonoBehaviour {
	public static Fader instance;
	
	Image image;
	bool fadeInProgress;
	bool fadeIn;
	Action onCompleteCB;
	bool fadeVolume = true;

	void Awake(){
		image = transform.GetComponent<Image>();
		image.enabled = false;
		instance = this;
	}

	void OnDestroy(){
		if(instance == this)
			instance = null;
	}

	public void AbortFadeInProgress(){
		if(!fadeInProgress)
			return;
		StopAllCoroutines();
		SetFadeLevel(fadeIn ? 0f : 1f);
		fadeInProgress = false;
		if(onCompleteCB != null){
			// The field is cleared before the call, so a callback that starts a new fade keeps its
			// own callback.
			var cb = onCompleteCB;
			onCompleteCB = null;
			cb();
		}
	}

	public Coroutine FadeIn(float fadeTime, bool fadeSound, Action onComplete = null){
		AbortFadeInProgress();
		fadeVolume = fadeSound;
		SetFadeLevel(1f);
		image.enabled = true;
		fadeIn = true;
		onCompleteCB = onComplete;
		fadeInProgress = true;
		return StartCoroutine(FadeCo(fadeTime));
	}

	public Coroutine FadeOut(float fadeTime, bool fadeSound, Action onComplete = null){
		AbortFadeInProgress();
		fadeVolume = fadeSound;
		SetFadeLevel(0f);
		image.enabled = true;
		fadeIn = false;
		onCompleteCB = onComplete;
		fadeInProgress = true;
		return StartCoroutine(FadeCo(fadeTime));
	}

	/// <summary>
	/// Value is the overlay alpha: 1 is opaque black and silences the listener, and 0 hides the
	/// image. The volume follows only while sound is enabled and the current fade asked for it.
	/// </summary>
	public void SetFadeLevel(float value){
		if(AudioManager.instance.IsSoundEnabled() && fadeVolume)
			AudioListener.volume = 1-value;
		image.enabled = value > 0;
		image.color = new Color(0,0,0,value);
	}

	IEnumerator FadeCo(float fadeTime){
		// Each frame's step is capped at 1/30 s, so a long frame cannot skip the fade. A 0.5 s
		// fade therefore takes at least 15 frames.
		const float MAX_INVERSE = 30f;
		float progress = 0f;
		fadeInProgress = true;
		if(fadeIn){
			// Fades in start three frames late and fades out end three frames late, which holds
			// full black around the change.
			yield return 0; yield return 0; yield return 0;
		}
		while(true){
			float dt = Mathf.Min(Time.unscaledDeltaTime,1f/MAX_INVERSE);
			progress += dt/fadeTime;
			progress = Mathf.Min(progress, 1f);
			float value = fadeIn ? 1f-progress : progress;
			if(AudioManager.instance.IsSoundEnabled() && fadeVolume)
				AudioListener.volume = 1-value;
			image.color = new Color(0,0,0,value);
			yield return 0;
			if(progress >= 1f)
				break;
		}
		if(!fadeIn){
			yield return 0; yield return 0; yield return 0;
		}
		if(fadeIn){
			image.enabled = false;
		}
		fadeInProgress = false;
		if(onCompleteCB != null){
			var cb = onCompleteCB;
			onCompleteCB = null;
			cb();
		}
	}
}
