/*
 * Controls the ragdoll driver seated in a vehicle. Awake caches body parts, face objects and the
 * body meshes, then copies the chosen costume's meshes onto them. While seated, the limbs are
 * kinematic, and LateUpdate either leans the torso and head with the vehicle or, on bikes, feeds
 * blend values to the rider animator. Eject hands the limbs to physics, launches the torso and
 * turns collisions back on a few frames later. From then on, LateUpdate records thrown distance
 * and height, steers the ragdoll from tilt input and checks whether it has come to rest; once the
 * torso settles with no OnBecameRested listener, dizzy stars appear and ghost recording stops.
 */
using UnityEngine;

public class Driver : MonoBehaviour
{
	public enum FaceExpression
	{
		None,
		Happy,
		Shock,
		Wince,
		Relief
	}

	/// <summary>
	/// Raised from TorsoAtRest on every call that finds the torso at rest. While it has
	/// subscribers, LateUpdate clears rested again, so the check and this event repeat each frame
	/// and no dizzy stars are created.
	/// </summary>
	public static System.Action OnBecameRested;

	/// <summary>
	/// Raised by the same rest check as OnBecameRested, but its subscribers do not hold back the
	/// dizzy stars.
	/// </summary>
	public static System.Action OnBecameRestedForGhost;

	public CrashEffect.Effect crashEffect;

	public ObjectTrail.Trail objectTrail;

	/// <summary>
	/// When set, the driver gets the fixed ghost doll and writes no GameData distances. After
	/// ejecting, it also gets no launch velocity and none of the steering or rest handling in
	/// LateUpdate.
	/// </summary>
	[System.NonSerialized]
	public bool bGhost;

	[System.NonSerialized]
	public Vehicle myVehicle;

	[System.NonSerialized]
	public ArmIK leftArmIK;

	[System.NonSerialized]
	public ArmIK rightArmIK;

	[System.NonSerialized]
	public Rigidbody pelvis;

	[System.NonSerialized]
	public Rigidbody mainBody;

	[System.NonSerialized]
	public bool rested;

	/// <summary>
	/// Supplies the driver index used for the costume lookup and the scream and hurt clips given to
	/// the audio manager.
	/// </summary>
	public DriverInfo myInfo;

	public CostumeItemInfo costume;

	public MeshRenderer driversHead;

	public GameObject dizzyStars;

	public Transform dizzyStarsPos;

	/// <summary>
	/// Added to the vehicle's last velocity and then scaled by ejectForce when Eject launches the
	/// torso.
	/// </summary>
	public Vector3 ejectVector;

	public float maxBodyLeanAngle = 30f;

	public FaceExpression currentExpresion = FaceExpression.Happy;

	/// <summary>
	/// Speed below which a body counts as at rest. It is compared squared against sqrMagnitude, so
	/// 0.05 becomes 0.0025.
	/// </summary>
	public float restMag = 0.05f;

	public float bodyPitchForce = 15f;

	public float ejectForce = 15f;

	public float bodyRollForce = 10000f;

	private const float afterTouchForce = 40f;

	private const float afterTouchForceHamsterBall = 0.5f;

	/// <summary>
	/// Picks the axis of the torque applied to the flying torso each frame: the torso's negative
	/// right axis when set, its up axis otherwise.
	/// </summary>
	public bool wasRammed;

	[System.NonSerialized]
	public bool starsCreated;

	private float winceDuration = 0.25f;

	/// <summary>
	/// Number of frames DelayCollision waits after ejecting before limb collisions come back on.
	/// </summary>
	private int frameYields = 5;

	private Transform leftHand;

	private Transform rightHand;

	/// <summary>
	/// Torso position that travelled distance is measured from along z; GameStarted takes it again
	/// after the cutscene.
	/// </summary>
	private Vector3 startPos;

	/// <summary>
	/// Torso position at ejection, the origin for thrown distance and thrown height.
	/// </summary>
	private Vector3 ejectedPos = Vector3.zero;

	private bool ejected;

	[System.NonSerialized]
	public bool cliffed;

	[System.NonSerialized]
	public MeshFilter upperLegLeft;

	[System.NonSerialized]
	public MeshFilter lowerLegLeft;

	[System.NonSerialized]
	public MeshFilter footLeft;

	[System.NonSerialized]
	public MeshFilter upperLegRight;

	[System.NonSerialized]
	public MeshFilter lowerLegRight;

	[System.NonSerialized]
	public MeshFilter footRight;

	/// <summary>
	/// Every rigidbody under the driver, gathered in Awake; SetPhysicsState and SetCollisionState
	/// change all of them together.
	/// </summary>
	public Rigidbody[] limbs;

	/// <summary>
	/// The head's starting local pitch, the base for the head tilt while seated.
	/// </summary>
	private float headPitchAngle;

	private Vector3 startBodyAngle;

	private GameObject happyFace;

	private GameObject shockFace;

	private GameObject winceFace;

	private GameObject reliefFace;

	private GameObject lastFace;

	/// <summary>
	/// Meshes that a costume overwrites, matched to the costume prefab's meshes by index, so their
	/// order matters.
	/// </summary>
	private MeshFilter[] dollMeshes;

	private float endWinceTime;

	private GameObject lastCostume;

	private Animator myAnimator;

	private float currentRiderBlendValue;

	private float currentRiderAirborneBlendValue;

	/// <summary>
	/// Set by Eject; from then on LateUpdate detaches the driver from its parent every frame,
	/// keeping world position.
	/// </summary>
	private bool unparentNextFrame;

	/// <summary>
	/// Distance already covered before this run, which LateUpdate adds the torso's z movement to.
	/// </summary>
	private float startTravelledDistance;

	private RaycastHit hit;

	private bool rollingLeft;

	public float minRollDirectionDuration = 1f;

	public float maxRollDirectionDuration = 4f;

	private float rollChangeTime;

	public static event System.Action onStopRecordingGhost;

	private void Awake()
	{
		// Every part below is found by a fixed child path, so renaming or moving one in the prefab
		// makes its lookup fail. The head shadow takes the head's mesh before any costume is
		// applied.
		transform.Find ("Pelvis/MiddleSpine/HeadShadow").GetComponent<MeshFilter>().mesh = transform.Find ("Pelvis/MiddleSpine/Head").GetComponent<MeshFilter>().mesh;
		myAnimator = GetComponent<Animator>();
		Transform driverTransform = transform;
		limbs = GetComponentsInChildren<Rigidbody>();
		pelvis = transform.Find ("Pelvis").GetComponent<Rigidbody>();
		mainBody = transform.Find ("Pelvis/MiddleSpine").GetComponent<Rigidbody>();
		headPitchAngle = driversHead.transform.localEulerAngles.x;
		startBodyAngle = mainBody.transform.localEulerAngles;
		startPos = mainBody.transform.position;
		dizzyStarsPos = driversHead.transform.Find("DizzyStarsPos");
		leftHand = driverTransform.Find("Pelvis/MiddleSpine/UpperArmLeft/LowerArmLeft/HandLeft");
		rightHand = driverTransform.Find("Pelvis/MiddleSpine/UpperArmRight/LowerArmRight/HandRight");
		leftArmIK = driverTransform.Find ("Pelvis/MiddleSpine/UpperArmLeft").GetComponent<ArmIK>();
		rightArmIK = driverTransform.Find ("Pelvis/MiddleSpine/UpperArmRight").GetComponent<ArmIK>();
		myVehicle = driverTransform.GetComponentInParent<Vehicle>();
		Transform headTransform = driversHead.transform;
		happyFace = headTransform.Find ("Face_Happy").gameObject;
		lastFace = happyFace;
		shockFace = headTransform.Find ("Face_Shock").gameObject;
		winceFace = headTransform.Find ("Face_Wince").gameObject;
		reliefFace = headTransform.Find ("Face_Relief").gameObject;
		upperLegLeft = driverTransform.Find("Pelvis/UpperLegLeft").GetComponent<MeshFilter>();
		lowerLegLeft = driverTransform.Find("Pelvis/UpperLegLeft/LowerLegLeft").GetComponent<MeshFilter>();
		footLeft = driverTransform.Find("Pelvis/UpperLegLeft/LowerLegLeft/FootLeft").GetComponent<MeshFilter>();
		upperLegRight = driverTransform.Find("Pelvis/UpperLegRight").GetComponent<MeshFilter>();
		lowerLegRight = driverTransform.Find("Pelvis/UpperLegRight/LowerLegRight").GetComponent<MeshFilter>();
		footRight = driverTransform.Find("Pelvis/UpperLegRight/LowerLegRight/FootRight").GetComponent<MeshFilter>();
		bBigHead = false;
		
		// Keep only meshes a costume replaces: anything whose parent is named Head and the
		// HeadShadow are left out, and the order of what remains must match the costume prefab's
		// mesh order.
		var meshList = new System.Collections.Generic.List<MeshFilter>();
		dollMeshes = gameObject.GetComponentsInChildren<MeshFilter>();
		for ( int meshLoop = 0; meshLoop < dollMeshes.Length; meshLoop++)
		{
			if ( dollMeshes[meshLoop].transform.parent.name != "Head" && dollMeshes[meshLoop].name != "HeadShadow")
			{
				meshList.Add( dollMeshes[meshLoop] );
			}
		}
		dollMeshes = meshList.ToArray();

		// Needs dollMeshes filled first, since the costume is copied onto it by index.
		ApplyCostume();
	}

	private void OnEnable()
	{
		StartScreen.onEasterEggHatched += BigHeadMode;
		Gamepad.OnDraranorSecretCodeCode += BigHeadMode;

		GameManager.onGameStarted += GameStarted;
		GameManager.onStartCutScene += CutsceneStarted;

		// Hands this driver's clips to the audio manager only when it exists; Start makes the same
		// assignment again.
		if(AudioManager.instance != null) {
			AudioManager.instance.SetClipArray(myInfo.shortScreams, AudioManager.SoundType.ShortScream);
			AudioManager.instance.SetClipArray(myInfo.screams, AudioManager.SoundType.PlayerScream);
			AudioManager.instance.SetClipArray(myInfo.hurtSounds, AudioManager.SoundType.PlayerHurt);
		}
	}

	// Use this for initialization
	private void Start()
	{
		// Seated limbs start kinematic, with no collisions or interpolation, carrying the
		// vehicle's current velocity.
		SetPhysicsState(true, myVehicle.rBody.velocity, false, false);
		// Bikes pose the body with the vehicle's animator controller instead of arm IK, starting
		// with the airborne blend at -1.
		if ( myVehicle.isBike )
		{
			myAnimator.runtimeAnimatorController = myVehicle.vehicleInfo.characterAnimController;
			myAnimator.enabled = true;
			myAnimator.SetTrigger("Riding");
			leftArmIK.enabled = false;
			rightArmIK.enabled = false;
			SetCollisionState(false);
			myAnimator.SetFloat("Airborne", -1f );
		}
		else
		{
			leftArmIK.enabled = true;
			rightArmIK.enabled = true;
		}

		if(AudioManager.instance != null) {
			AudioManager.instance.SetClipArray(myInfo.shortScreams, AudioManager.SoundType.ShortScream);
			AudioManager.instance.SetClipArray(myInfo.screams, AudioManager.SoundType.PlayerScream);
			AudioManager.instance.SetClipArray(myInfo.hurtSounds, AudioManager.SoundType.PlayerHurt);
		}

		// When reviving, distance carries on from the stored total instead of restarting at zero.
		if ( GameManager.reviving )
		{
			startTravelledDistance = GameData.travelledDistance;
		}
		else
		{
			startTravelledDistance = 0f;
		}
	}

	private void OnDisable()
	{
		StartScreen.onEasterEggHatched -= BigHeadMode;
		Gamepad.OnDraranorSecretCodeCode -= BigHeadMode;

		GameManager.onGameStarted -= GameStarted;
		GameManager.onStartCutScene -= CutsceneStarted;
	}

	private void CutsceneStarted()
	{
	}

	private void GameStarted()
	{
		// Every face is hidden before shock is shown, because ChangeExpression only hides the face
		// recorded last.
		happyFace.SetActive (false);
		reliefFace.SetActive (false);
		shockFace.SetActive( false );
		winceFace.SetActive( false );
		ChangeExpression(FaceExpression.Shock);
		pelvis.transform.localPosition = Vector3.zero;
		if ( myVehicle.isBike )
		{
			myAnimator.enabled = true;
			myAnimator.SetTrigger("Riding");
			leftArmIK.enabled = false;
			rightArmIK.enabled = false;
		}
		else
		{
			myAnimator.enabled = false;
			leftArmIK.enabled = true;
			rightArmIK.enabled = true;
		}
		// Reset Start Position after cutscene
		startPos = mainBody.transform.position;

		// A costume's object trail is started only once the game begins.
		if ( objectTrail != ObjectTrail.Trail.None )
			ObjectTrail.instance.Init( objectTrail );
	}

	public void BigHeadMode()
	{
		BigHeadMode(true);
	}

	/// <summary>
	/// Scales the head to twice its size on every axis and shows the shock face. The parameterless
	/// overload, which the two static events call, also plays a scream.
	/// </summary>
	public void BigHeadMode(bool playAudio)
	{
		driversHead.transform.localScale = new Vector3( 2f, 2f, 2f);
		if(playAudio)
		AudioManager.instance.PlaySoundEffect( AudioManager.SoundType.PlayerScream, false, false, null );
		ChangeExpression(FaceExpression.Shock);
		bBigHead = true;
	}
	[System.NonSerialized]
	public bool bBigHead;

	/// <summary>
	/// Instantiates the costume prefab only to copy its meshes and materials onto dollMeshes by
	/// index, then destroys the copy. Outside ghost mode, the costume comes from a queued replay or
	/// else from the saved choice for this driver, with a per-driver default when none matches.
	/// Costume 0 on a vehicle with a locked driver uses that driver's prefab. If the mesh counts
	/// differ, nothing is copied, and crashEffect and objectTrail keep their old values.
	/// </summary>
	public void ApplyCostume()
	{
		GameObject newDollGO;

		if ( !bGhost )
		{
			int costumeID = (BrakesReplayManager.bReplayNext) ? BrakesReplayManager.currentReplay.costumeID : GameData.GetCostume( myInfo.index );

			costume = CostumeInfoSet.instance.GetCostume( costumeID );
			if ( costume == null )
				costume = CostumeInfoSet.instance.GetCostume( myInfo.index == 0 ? GameData.DEFAULT_COSTUME_PHIL : GameData.DEFAULT_COSTUME_ANITA);  // default

			var vehicleInfo = VehicleInfoSet.instance.data[GameData.GetVehicle()];
			
			newDollGO = Instantiate( costumeID == 0 && vehicleInfo.HasLockedDriver() ? vehicleInfo.LoadLockedDriverPrefab() : costume.LoadPrefab() );
		}
		else
		{
			costume = CostumeInfoSet.instance.GetCostume(0);
			newDollGO = Instantiate( Resources.Load <GameObject>(Global.ResourceRoot + "/Ghosts/GhostBlue_M") );
		}

		MeshFilter[] newMeshes = newDollGO.GetComponentsInChildren<MeshFilter>();
		if ( newMeshes.Length != dollMeshes.Length )
		{
			Destroy( newDollGO );
			return;
		}

		for ( int i = 0; i < newMeshes.Length; i++ )
		{
			dollMeshes[i].mesh = newMeshes[i].mesh;
			dollMeshes[i].GetComponent<MeshRenderer>().material = newMeshes[i].GetComponent<MeshRenderer>().material;
		}

		Destroy( newDollGO );

		crashEffect = costume.specialAbility;
		objectTrail = costume.objectTrail;
	}

	/// <summary>
	/// Hides only the face held in lastFace, then shows the new one. None shows no face and leaves
	/// lastFace on the hidden one. Wince also sets when LateUpdate ends it: at Time.time 10 that is
	/// 10.25.
	/// </summary>
	public void ChangeExpression( FaceExpression expression )
	{
		lastFace.SetActive( false );
		switch ( expression )
		{
			case FaceExpression.Happy:
			{
				happyFace.SetActive( true );
				lastFace = happyFace;
				break;
			}
			case FaceExpression.Relief:
			{
				reliefFace.SetActive( true );
				lastFace = reliefFace;
				break;
			}
			case FaceExpression.Shock:
			{
				shockFace.SetActive( true );
				lastFace = shockFace;
				break;
			}
			case FaceExpression.Wince:
			{
				winceFace.SetActive( true );
				lastFace = winceFace;
				endWinceTime = Time.time + winceDuration;
				break;
			}
		}
		currentExpresion = expression;
	}

	/// <summary>
	/// Gives every limb the same interpolation, collision flag, velocity and kinematic flag, so the
	/// whole ragdoll switches state at once.
	/// </summary>
	public void SetPhysicsState( bool kinematic, Vector3 velocity, bool collision, bool interpolate = true)
	{
		foreach ( Rigidbody limb in limbs )
		{
			if ( interpolate )
				limb.interpolation = RigidbodyInterpolation.Interpolate;
			else
				limb.interpolation = RigidbodyInterpolation.None;
			limb.detectCollisions = collision;
			limb.velocity = velocity;
			limb.isKinematic = kinematic;
		}
	}

	public void Eject( bool useEjectVector = true)
	{
		ejected = true;
		myAnimator.enabled = false;
		leftArmIK.enabled = false;
		rightArmIK.enabled = false;
		// With animator and IK off, the hands are set to fixed local rotations.
		leftHand.localEulerAngles = new Vector3( 0f, 0f, 90f);
		rightHand.localEulerAngles = new Vector3( 0f, 0f, 270f);
		AudioManager.instance.PlaySoundEffect( AudioManager.SoundType.PlayerScream, true, true, driversHead.gameObject.transform);
		// Detaching is left to LateUpdate, which clears the parent while keeping world position.
		unparentNextFrame = true;
		if ( crashEffect != CrashEffect.Effect.None )
		{
			// The crash effect fires unless this is a ghost while a replay is being challenged.
			if( !bGhost || !BrakesReplayManager.ChallengingReplay() )
				CrashEffect.Activate(crashEffect);
		}
		if ( !bGhost )
		{
			// Limbs become dynamic with collisions off, then the torso is launched. With
			// ejectVector (0, 1, 0), last velocity (0, 0, 10) and ejectForce 15 this gives (0, 15,
			// 150). Bikes scale by 17.25, giving (0, 17.25, 172.5). Without the eject vector, the
			// torso just keeps the last velocity.
			SetPhysicsState( false, myVehicle.rBody.velocity, false, true );
			if(!myVehicle.isBike)
				mainBody.velocity = (useEjectVector ? (ejectVector + myVehicle.lastvelocity) * ejectForce : myVehicle.lastvelocity);
			else
			mainBody.velocity = (useEjectVector ? (ejectVector + myVehicle.lastvelocity) * (ejectForce * 1.15f) : myVehicle.lastvelocity);
			mainBody.AddTorque( mainBody.transform.right * bodyPitchForce, ForceMode.VelocityChange );
			ejectedPos = mainBody.transform.position;

			StartCoroutine( DelayCollision(useEjectVector));
		}
		else
		{
			// A ghost's limbs start from zero velocity.
			SetPhysicsState(false, Vector3.zero, false, true);
			ejectedPos = mainBody.transform.position;
			ejected = true;

			StartCoroutine(DelayCollision(useEjectVector));
		}
		ChangeExpression(FaceExpression.Shock);
	}


	private void SetCollisionState( bool state )
	{
		foreach ( Rigidbody limb in limbs )
		{
			limb.detectCollisions = state;
		}
	}

	// Add delay to enable collisions after ejecting
	private System.Collections.IEnumerator DelayCollision( bool disableWindscreenCollision )
	{
		// The windscreen collider is switched off only for launches that use the eject vector, and
		// stays off after the delay.
		if ( disableWindscreenCollision && myVehicle.windscreenCollider != null )
			myVehicle.windscreenCollider.SetActive( false );
		for ( int i = 0; i < frameYields; i++ )
			yield return null;
		SetCollisionState( true );
	}

	/// <summary>
	/// Checks only the torso: a velocity of (0.03, 0, 0.03) has sqrMagnitude 0.0018, under 0.0025,
	/// so it counts as at rest. Every call that passes raises both events and sets rested.
	/// </summary>
	public bool TorsoAtRest()
	{
		if ( mainBody.velocity.sqrMagnitude > restMag * restMag )
		{
			return false;
		}

		if ( OnBecameRested != null )
		{
			OnBecameRested();
		}

		if ( OnBecameRestedForGhost != null )
		{
			OnBecameRestedForGhost();
		}

		rested = true;
		
		return true;
	}

	/// <summary>
	/// Like TorsoAtRest, but every limb must be under restMag, and nothing is raised or stored.
	/// </summary>
	public bool BodyAtRest()
	{
		foreach ( Rigidbody limb in limbs )
		{
			if ( limb.velocity.sqrMagnitude > restMag * restMag )
				return false;
		}
		return true;
	}

	// Create a 'roll' pattern for the torso to give a realistic look
	private void RollAround()
	{
		if ( rollChangeTime == 0f )
			rollChangeTime = Time.time + Random.Range(minRollDirectionDuration, maxRollDirectionDuration);
		else if ( Time.time > rollChangeTime )
		{
			rollingLeft = !rollingLeft;
			rollChangeTime = Time.time + Random.Range(minRollDirectionDuration, maxRollDirectionDuration);
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PlayerHurt, true, true, driversHead.transform);
			ChangeExpression( FaceExpression.Wince );
		}
		if ( rollingLeft )
		{
			pelvis.AddTorque(pelvis.transform.up * bodyRollForce, ForceMode.Force);
			mainBody.AddTorque(mainBody.transform.up * bodyRollForce, ForceMode.Force);
		}
		else
		{
			pelvis.AddTorque(pelvis.transform.up * -bodyRollForce, ForceMode.Force);
			mainBody.AddTorque(mainBody.transform.up * -bodyRollForce, ForceMode.Force);
		}
	}

	/// <summary>
	/// Pushes sideways along world x in proportion to forward speed and tilt: a z speed of 20 with
	/// tilt 0.5 gives a force of 400 on the torso. Inside a hamster ball, the ball is pushed
	/// instead with factor 0.5, giving 5.
	/// </summary>
	private void RagdollSteer()
	{
		HamsterBall hamsterBall = mainBody.GetComponentInParent<HamsterBall>();
		if ( hamsterBall == null )
			mainBody.AddForce( mainBody.velocity.z * InputManager.tiltInput * afterTouchForce, 0f, 0f);
		else
			hamsterBall.ballRB.AddForce( hamsterBall.ballRB.velocity.z * InputManager.tiltInput * afterTouchForceHamsterBall, 0f, 0f);
	}

	// UI spinning stars effect after crashing
	public void CreateDizzyStars()
	{
		// starsCreated limits this to once per driver, and only a non-ghost driver stops ghost
		// recording.
		if ( !starsCreated )
		{
			GameObject starsObject = Instantiate( dizzyStars, driversHead.transform.position, Quaternion.identity );
			DizzyStars stars = starsObject.GetComponent<DizzyStars>();
			stars.head = dizzyStarsPos;
			ChangeExpression( FaceExpression.Relief );
			starsCreated = true;
			if ( !bGhost )
				if (Driver.onStopRecordingGhost != null)
					Driver.onStopRecordingGhost();

			// The delayed game over screen is queued only from the crashed or screenshot screens.
			HUDManager.Screen screen = HUDManager.instance.GetCurrentScreen();
			if ( screen == HUDManager.Screen.Crashed || screen == HUDManager.Screen.Screenshot )
				HUDManager.instance.ShowDelayedGameOverScreen();
		}
	}

	private void LateUpdate()
	{
		if ( unparentNextFrame )
			transform.SetParent( null, true );
		// A wince lasts winceDuration, then turns to relief once the stars exist, or to shock
		// before that.
		if ( currentExpresion == FaceExpression.Wince && Time.time > endWinceTime )
			ChangeExpression( starsCreated ? FaceExpression.Relief : FaceExpression.Shock);

		Vector3 currentPos = mainBody.transform.position;
		// For example, reviving at 120 with the torso now 30 units ahead of startPos gives 150.
		if ( !bGhost )
			GameData.travelledDistance = startTravelledDistance + (currentPos.z - startPos.z);

		if ( ejected )
		{
			if ( !bGhost )
			{
				// Thrown distance follows the current z offset and can shrink; thrown height keeps
				// the highest point reached.
				GameData.thrownDistance = currentPos.z - ejectedPos.z;
				GameData.thrownHeight = Mathf.Max( GameData.thrownHeight, currentPos.y - ejectedPos.y);
			}

			if ( !bGhost )
			{
				if ( !rested )
					TorsoAtRest();
				if ( rested )
				{
					// Stars appear only when nothing listens to OnBecameRested; with listeners,
					// rested is cleared so the check runs again next frame.
					if ( OnBecameRested == null )
						CreateDizzyStars();
					else
						rested = false;
					return;
				}
				mainBody.AddTorque( (wasRammed ? -mainBody.transform.right : mainBody.transform.up)*100f, ForceMode.Force );
				RagdollSteer();
				// With no ground below the torso, the pelvis is lifted 1.5 units and every limb is
				// relaunched at (pelvis x speed, 5, 5) with collisions on.
				if( !Physics.Raycast(mainBody.position, Vector3.down, out hit))
				{
					pelvis.transform.position += new Vector3( 0f, 1.5f, 0f);
					SetPhysicsState( false, new Vector3( pelvis.velocity.x, 5f, 5f ), true );
					if ( crashEffect != CrashEffect.Effect.None )
						rested = true; // special effect launching physics issue
				}
				else if ( hit.distance > 25f )
				{
					// Ground more than 25 units below pulls the torso down with an extra force.
					mainBody.AddForce( Vector3.down*1000.0f );
				}

				// If there is still no ground below, the torso is moved 10 units along x toward
				// zero: at x = 12, the sign is -1 and it moves to 2.
				float sign = -Mathf.Sign( mainBody.position.x );
				if(!Physics.Raycast(mainBody.position, Vector3.down, out hit))
				{
					mainBody.position += new Vector3( sign*10f, 0f, 0f);
					SetPhysicsState( false, new Vector3( pelvis.velocity.x, 5f, 5f ), true );
				}
			}
		}
		else
		{
			if ( CameraManager.instance == null )
				return;

			// The cockpit view holds the body still: bikes get neutral blends and cars get the
			// starting torso angle.
			if ( CameraManager.instance.cockpit )
			{
				if ( myVehicle.isBike )
				{
					myAnimator.SetFloat("RiderPosition", 0f);
					myAnimator.SetFloat("Airborne", -1f );
				}
				else
				mainBody.transform.localEulerAngles = startBodyAngle;
			}
			else
			{
				if ( myVehicle.isBike )
				{
					// The blend moves toward -1 or 1 at rate deltaTime*10 and eases back to 0 at
					// half that rate; at 60 fps, one step covers about a sixth of the gap.
					if ( myVehicle.lastInputvalue < 0f )
						currentRiderBlendValue = Mathf.Lerp( currentRiderBlendValue, -1f, Time.deltaTime * 10f);
					else if ( myVehicle.lastInputvalue > 0f )
						currentRiderBlendValue = Mathf.Lerp( currentRiderBlendValue, 1f, Time.deltaTime * 10f);
					else
						currentRiderBlendValue = Mathf.Lerp( currentRiderBlendValue, 0f, Time.deltaTime * 5f);
					myAnimator.SetFloat("RiderPosition", currentRiderBlendValue);
					if( myVehicle.airborne )
						currentRiderAirborneBlendValue = Mathf.Lerp( currentRiderAirborneBlendValue, 1f, Time.deltaTime * 5f);
					else
						currentRiderAirborneBlendValue = Mathf.Lerp( currentRiderAirborneBlendValue, -1f, Time.deltaTime * 5f);
					myAnimator.SetFloat("Airborne", currentRiderAirborneBlendValue);
				}
				else
				{
					// The vehicle's yaw becomes the torso roll, clamped to maxBodyLeanAngle either
					// side of 0. With 30, a yaw of 45 gives 30, 300 gives 330 and 350 stays 350.
					float zRot = (myVehicle.rBody.transform.eulerAngles.y);
					if ( zRot < 180f )
					{
						if ( zRot > maxBodyLeanAngle )
							zRot = maxBodyLeanAngle;
					}
					else
					{
						if ( zRot < 360f - maxBodyLeanAngle )
							zRot = 360f - maxBodyLeanAngle;
					}
					mainBody.transform.localEulerAngles = new Vector3( mainBody.transform.localEulerAngles.x, mainBody.transform.localEulerAngles.y, zRot);

					if ( GameManager.gameStarted )
					{
						// Vehicle pitch below headPitchAngle is added to it; otherwise the head
						// keeps headPitchAngle. With a base of 10, pitch 5 gives 15 and pitch 350
						// gives 10.
						float xRot = myVehicle.rBody.transform.eulerAngles.x;
						if ( xRot < headPitchAngle)
							xRot = headPitchAngle + myVehicle.rBody.transform.eulerAngles.x;
						else
							xRot = headPitchAngle;
						driversHead.transform.localEulerAngles = new Vector3( xRot, mainBody.transform.localEulerAngles.y, zRot);
					}
				}
			}
		}
	}

	/// <summary>
	/// Parses the enum by name, so an unknown name throws. It shows the effect's icon and fires the
	/// effect now only when asked and before the dizzy stars appear.
	/// </summary>
	public void AddCrashEffect(string effect, bool activateNow)
	{
		crashEffect = (CrashEffect.Effect)System.Enum.Parse( typeof(CrashEffect.Effect), effect );
		CommonScreen.instance.EnableCrashEffectIcon( crashEffect );
		if ( activateNow && !starsCreated)
			CrashEffect.Activate( crashEffect );
	}
}
