/*
 * Serializable settings for one cutscene shot: its length, set, camera, driver attachments,
 * expression and animator state, music start, an optional vehicle move, and timed lists of sounds
 * and particle effects. The played and moved flags are NonSerialized runtime state, so they start
 * false after loading.
 */
using UnityEngine;

[System.Serializable]
public class CutsceneShotSoundFX {
	public float timeToPlay;
	public AudioManager.SoundType sound;
	[System.NonSerialized] public bool played;
	public bool spatial;
	public bool attach;
	public bool attachToPlayer;
	public Transform location;
}

[System.Serializable]
public class CutsceneShotParticleFX {
	public float timeToPlay;
	public FXManager.FXType effect;
	[System.NonSerialized] public bool played;
	public bool alignWithXForm;
	public Transform xForm;
}


[System.Serializable]
public class CutsceneShot {
	public float duration = 1.0f;
	public GameObject set = null;
	public AudioSource engineSource = null;
	public bool attachedToDriverPosition = false;
	public bool attachedToDriverHead = false;
	public bool setExpression = false;
	public Driver.FaceExpression expression = Driver.FaceExpression.Happy;
	public float expressionTime;
	public bool useDriverAnimator = false;
	public string driverAnimatorState = "";
	public bool startMusic = false;
	[System.NonSerialized] public bool musicPlayed;
	public float startMusicTime;
	public Transform cameraXForm;
	public bool moveVehicle = false;
	[System.NonSerialized] public bool vehicleMoved;
	public float startMoveTime;
	public float movedStartVelocity = 26;
	public Transform moveVehicleXForm;
	public CutsceneShotSoundFX[] sounds;
	public CutsceneShotParticleFX[] effects;
}
