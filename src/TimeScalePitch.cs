/*
 * Multiplies the AudioSource's starting pitch by Time.timeScale every frame, so audio follows game
 * speed and a timescale of 0 gives pitch 0.
 */
using UnityEngine;

public class TimeScalePitch : MonoBehaviour {

    AudioSource source;
    float startPitch = 1f;

	void Awake () {
        source = GetComponent<AudioSource>();
        startPitch = source.pitch;
	}
	
	void Update () {
        source.pitch = startPitch * Time.timeScale;
	}
}
