/*
 * Turns touch, gamepad and device tilt into static steering and tilt values that other code reads.
 * FixedUpdate picks the mode. Screenshot mode zeroes both values. A crashed player vehicle gets
 * tiltInput from keyboard, accelerometer and right stick. Otherwise UpdateSteeringInput moves
 * steeringInputValue within -1..1. Steering is cleared on every scene load, and screenMid follows
 * orientation changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class InputManager : MonoBehaviour {

	public static InputManager instance = null;
	public static float steeringInputValue;
	public static bool steering;

	public static float tiltInput;

	const float carSteeringSensitivity = 10.0f;
	const float bikeSteeringSensitivity = 2.0f;
	public float straightenRate = 1.0f;

	Touch touch;

	public bool testSteering = false;
	public bool inFlip = false;

	int screenMid;
	float currentSteeringSensitivity;

	void Awake()
	{
		steeringInputValue = 0f;
		steering = false;
		inFlip = false;

		screenMid = Screen.width/2;
	}

	void Start () {
		
		currentSteeringSensitivity = carSteeringSensitivity;
	}

	void UpdateScreenMid()
	{
		screenMid = Screen.width/2;
	}

	void OnEnable()
	{
		GameManager.onOrientationChanged += UpdateScreenMid;
		SceneManager.sceneLoaded += OnLevelFinishedLoading;
	}

	void OnDisable()
	{
		GameManager.onOrientationChanged -= UpdateScreenMid;
		SceneManager.sceneLoaded -= OnLevelFinishedLoading;
	}

	private void UpdateSteeringInput()
	{
		steering = false;

		if( steering == false )
		{
			if( Input.touchCount > 0 ) 
			{
				touch = Input.GetTouch(0);
				if ( touch.position.x < screenMid )
				{
					TurnLeft();
				}
				else
				{
					TurnRight();
				}
				steering = true;
			}
		}

		if( steering == false )
		{
			// Without touch, steeringInputValue is replaced by the D-pad value; past 0.2 either
			// way a turn step is added on top, and TurnLeft or TurnRight set steering, which skips
			// the joystick check.
			steeringInputValue = Gamepad.GetAxis(Gamepad.Axis.D_PAD_X);

			if( Mathf.Abs(steeringInputValue) > 0.2f )
			{
				
				if( steeringInputValue < 0f )
				{
					TurnLeft();
				}
				else
				{
					TurnRight();
				}
	
			}
		}

		if( steering == false )
		{
			float joystickAxis =  Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X);
			if( Mathf.Abs(joystickAxis) > 0.2f )
			{
				steering = true;
				// Squared while keeping the sign, so small deflections steer gently: 0.5 gives
				// 0.25, -0.8 gives -0.64.
				steeringInputValue = joystickAxis * Mathf.Abs( joystickAxis );
			}
		}

		if( steering == false && steeringInputValue != 0f )
		{
			Straighten();
		}
	}

	void TurnLeft()
	{
		steering = true;
		// Called from FixedUpdate, where Time.deltaTime is the fixed step: at 10 per second and a
		// 0.02 s step each call moves 0.2, reaching full lock after five steps.
		steeringInputValue -= currentSteeringSensitivity * Time.deltaTime;
		if( steeringInputValue < -1f )
			steeringInputValue = -1f;
	}
	
	void TurnRight()
	{
		steering = true;
		steeringInputValue += currentSteeringSensitivity * Time.deltaTime;
		if( steeringInputValue > 1f )
			steeringInputValue = 1f;
	}

	void Straighten()
	{
		if( steeringInputValue == 0 )
			return;

		// Moves back toward zero at straightenRate per second and clamps at zero so the value
		// never crosses to the other side.
		if( steeringInputValue <0f )
		{
			steeringInputValue += straightenRate * Time.deltaTime;
			if( steeringInputValue > 0 ) steeringInputValue = 0f;
		}
		else if( steeringInputValue >0f )
		{
			steeringInputValue -= straightenRate * Time.deltaTime;
			if( steeringInputValue < 0 ) steeringInputValue = 0f;
		}
	}

	void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
	{
		steeringInputValue = 0f;
	}

	void Update () {		
	}

	void FixedUpdate()
	{
			if ( GameManager.instance != null && GameManager.instance.screenshotMode == true )
			{
				tiltInput = 0f;
				steeringInputValue = 0f;
				return;	
			}


		// Before the game starts nothing is updated and the last values stay, unless testSteering
		// is set, which also skips the GameManager checks below.
		if( GameManager.gameStarted == false && testSteering == false )
			return;
		
		if( testSteering == true )
		{
			UpdateSteeringInput();
			return;
		}

		if( GameManager.instance == null )
			return;

		if( GameManager.instance.playerVehicle.crashed == false )
		{
			if( GameManager.instance.playerVehicle.bGhost == false )
			{
				UpdateSteeringInput();
			}
		}
		else
		{
			
			steeringInputValue = 0;
			tiltInput = Input.GetAxis("Horizontal");
			// Tilt is quantized: a normalized x beyond 0.25 counts as full -1 or 1, anything
			// smaller as 0, so 0.4 becomes 1.
			float xDir = Input.acceleration.normalized.x;
			if( Mathf.Abs( xDir) > 0.25f )
			{
				xDir = xDir > 0f ? 1 : -1;
			}
			else
				xDir = 0f;

			tiltInput += xDir;

			if( Gamepad.UsingGamepad() == true )
				tiltInput +=  Gamepad.GetAxis(Gamepad.Axis.R_JOYSTICK_X);
		}
	}
}
