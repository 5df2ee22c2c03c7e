using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Prize information
/// </summary>
public class PrizeInfo
{
    public int index;                   // either vehicle or costume index
    /// <summary>
    /// Renderers of the spawned prize, kept disabled until that crate's reveal animation event.
    /// </summary>
    public MeshRenderer[] meshes;
    public bool isCar;
}

/// <summary>
/// Controls the camera positions while opening the prize
/// </summary>
public class PrizeScreenCameraController : MonoBehaviour
{

    // Static
    public static PrizeScreenCameraController instance;

    #region callback actions

    /// <summary>
    /// onPrizeSelected fires in the frame a crate is picked. onPrizeRevealed fires FXDelay seconds
    /// later.
    /// </summary>
    public static System.Action onPrizeRevealed;
    public static System.Action onPrizeSelected;

    #endregion

    #region parameters

    /// <summary>
    /// Length of transition
    /// </summary>
    public float transitionTime = 1.0f;
    /// <summary>
    /// Delay for the second crate
    /// </summary>
    public float secondCrateDelay = 5.0f;
    /// <summary>
    /// Delay for the third crate
    /// </summary>
    public float thirdCrateDelay = 0.5f;
    /// <summary>
    /// Delay before focusing on the prize
    /// </summary>
    public float focusDelay = 1.0f;
    /// <summary>
    /// Delay before showing FX
    /// </summary>
    public float FXDelay = 3.5f;


    /// <summary>
    /// Minimum ortho amount to go from base to 7.5 width
    /// </summary>
    public float orthoStartMin;
    /// <summary>
    /// Maximum ortho amount to go from base to 7.5 width
    /// </summary>
    public float orthoStartMax;

    // Default value of the ortho starting width on our minimum width ratios (ie. 1024x768)
    float orthoStartBase = 26; 

    /// <summary>
    /// Camera speed graph
    /// </summary>
    public AnimationCurve transitionCurve;
    /// <summary>
    /// Mask for prize boxes
    /// </summary>
    public LayerMask buttonMask;

    /// <summary>
    /// Base width of the camera use for calculating start ortho size
    /// </summary>
    public float orthographicStartBaseWidth = 1.0f;
    /// <summary>
    /// Initial size of the ortho camera vertically
    /// </summary>
    public float startOrthoSize = 1.0f;
    /// <summary>
    /// End size of the ortho camera vertically
    /// </summary>
    public float endOrthoSize = 1.0f;
    /// <summary>
    /// Minimum end ortho size for vehicle
    /// </summary>
    public float minEndOrthoSize = 4.5f;
    /// <summary>
    /// Screen with needed for vehicle prize
    /// </summary>
    public float orthographicEndBaseWidth = 7.5f;

    /// <summary>
    /// Minimum end ortho size for costumes in portrait
    /// </summary>
    public float minEndOrthoSizeCostumePortrait = 2.25f;
    /// <summary>
    /// Screen with needed for costume prize in portrait orientation
    /// </summary>
    public float orthoEndWidthCostumePortrait = 2.25f;
    /// <summary>
    /// Added to the focus target for costumes in portrait so the doll sits higher in frame.
    /// </summary>
    Vector3 camOffsetPortrait = new Vector3(0, 1, 0);

    /// <summary>
    /// Minimum end ortho size for costumes in ladscape
    /// </summary>
    public float minEndOrthoSizeCostumeLandscape = 3.5f;
    /// <summary>
    /// Screen with needed for costume prize in landscape orientation
    /// </summary>
    public float orthoEndWidthCostumeLandscape = 3.5f;
    Vector3 camOffsetLandscape = new Vector3(0, 0.75f, 0);

    #endregion

    #region Position anchors

    /// <summary>
    /// Crate roots are reparented to one of these sets depending on orientation.
    /// </summary>
    Transform[] LS_Pos = new Transform[3];
    Transform[] PT_Pos = new Transform[3];
    #endregion

    #region Populated from our initialization set
    /// <summary>
    /// List of prize info to display in the box
    /// </summary>
    [System.NonSerialized]
    public PrizeInfo[] prizeInfo;
    /// <summary>
    /// List of available prizes to pull from to fill the prizeInfo array
    /// </summary>
	List<PrizeInfo> availablePrizes;

    GameObject currentUIPrize;
    GameObject currentUIVehicleRoot;
    #endregion

    //Const val;
    const int PRIZE_COUNT = 3;
    

    #region Transform references

    // Roots of each crate. 
    // The crate should face east initially from here
    Transform[] prizeRoot = new Transform[PRIZE_COUNT];

    // Animator on the crate
    Animator[] prizeAnimator = new Animator[PRIZE_COUNT];

    // Transforms to denote focus of the prize
    // Offsets are needed for some objects that need to be centered on a different pivot
    Transform[] prizeOffset = new Transform[PRIZE_COUNT];

    // The looted crate
    [System.NonSerialized]
    public int selectedPrizeIndex = -1;

    // Transform of the camera controller
    Transform cameraXForm;

    // Camera component
    Camera cam;

    // Transform for all effects of camera
    Transform effects;

    Transform[] crateRoot = new Transform[PRIZE_COUNT];
    /// <summary>
    /// Eased per-crate scale applied in UpdateSelectedScale; reset to 1 on enable.
    /// </summary>
    float[] prizeScalers = new float[PRIZE_COUNT];

    #endregion

    #region Sound objects

    GameObject audioSource;

    #endregion

    #region Camera state vars

    /// <summary>
    /// selectingEnabled is set by Init. focusing is true only while FocusOnPrize runs, and
    /// sequenceComplete becomes true when it ends. Together they decide which ortho size and camera
    /// parent apply.
    /// </summary>
    bool selectingEnabled;
    bool sequenceComplete;
    bool focusing;
    bool prizeIsCar;
    #endregion

    #region Gamepad stuff

    /// <summary>
    /// gamepadSelectedPrize is kept in 0..2 and starts on the middle crate. ACTION is ignored until
    /// it has been released once, so a press carried in from the previous screen cannot pick a
    /// crate. The blocker needs the stick back under 0.25 before the next step, and it starts set
    /// so a stick already held does not move the selection.
    /// </summary>
    int gamepadSelectedPrize;
    bool gamepadActionNotHeldDownOnStart;
    bool gamepadRepeatedInputBlocker;

    #endregion

    #region Input members

    Vector2 touchPos;

    #endregion

    bool playJumpBuffer;

    /// <summary>
    /// The child names _01.._03 map to indices 0..2. instance is read by PrizeScreen.PrizeSelected.
    /// </summary>
    void Awake()
    {
        instance = this;

        Transform transform = base.transform;

        // Find our transforms
        for (int i = 0; i < PRIZE_COUNT; i++)
        {
            LS_Pos[i] = transform.Find("LS_Pos_0" + (i + 1) );
            PT_Pos[i] = transform.Find("PT_Pos_0" + (i + 1));

            prizeRoot[i] = transform.Find("PrizeRoot_0" + (i + 1));
            crateRoot[i] = prizeRoot[i].transform.Find("CarCrate");
            prizeAnimator[i] = crateRoot[i].GetComponent<Animator>();
            prizeOffset[i] = transform.Find("Prize_0" + (i + 1) + "_xForm");
        }

        // Av gear
        effects = transform.Find("FX");
        audioSource = transform.Find("Audio").gameObject;

        transform = base.transform.Find("CamRoot");
        cameraXForm = transform.Find("Camera");
        cam = cameraXForm.GetComponent<Camera>();

        // Reads GameManager.instance.orientation, so GameManager must already exist.
        CalculateOrthoSize();

        // Create our prize list
        prizeInfo = new PrizeInfo[PRIZE_COUNT];

        // Fill the prizes with an empty object
        for( int i = 0; i < PRIZE_COUNT; i++ )
        {
            prizeInfo[i] = new PrizeInfo();
        }
    }

    private Transform winningRoot;

    /// <summary>
    /// Initializes crate montage
    /// </summary>
    /// <param name="isCar">True if you're unlocking a vehicle. Otherwise a costume (driver)</param>
    public void Init( bool isCar )
    {
        selectingEnabled = true;

        prizeIsCar = isCar;


        // Update the crate with the costume crate meshes
        if( !prizeIsCar )
        {
            var obj = Resources.Load(Global.ResourceRoot + "/Costumes/CostumeCrate");
            var crate = (GameObject)Instantiate(obj);
            var meshes = crate.GetComponentsInChildren<MeshFilter>();

            for( int i = 0; i < PRIZE_COUNT; i++ )
            {
                // Relies on the CostumeCrate prefab's filter order: the first is the floor, the
                // second the roof. The costume crate also gets a larger touch collider.
                crateRoot[i].Find("Floor").GetComponent<MeshFilter>().sharedMesh = meshes[0].mesh;
                crateRoot[i].Find("CraneAnchor/Roof").GetComponent<MeshFilter>().sharedMesh = meshes[1].mesh;

                var col = crateRoot[i].parent.Find("TouchCollider").GetComponent<BoxCollider>();
                col.size = new Vector3(4, 4, 4);
                col.center = new Vector3(-2, -0.5f, 0);
            }

            Destroy(crate);
        }

        for (int i = 0; i < PRIZE_COUNT; i++)
            crateRoot[i].gameObject.SetActive(true);

        // Create the prizes
        CreatePrizes();
    }

    void OnEnable()
    {
        // Clears any previous pick so input is accepted again.
        selectedPrizeIndex = -1;
        gamepadSelectedPrize = 1;
        gamepadActionNotHeldDownOnStart = true;
        gamepadRepeatedInputBlocker = true;

        prizeScalers[0] = 1;
        prizeScalers[1] = 1;
        prizeScalers[2] = 1;
        // Removed in OnDisable.
        GameManager.onOrientationChanged += UpdateOrientation;
        UpdateOrientation();
    }

    void UpdateOrientation()
    {
        // Recalculate our ortho size
        CalculateOrthoSize();

        // Update where we are now
        SetPrizePositions();

        // What if the crate is a costume? We need to adjust more stuff up since top does't view center in portrait mode
        if( !prizeIsCar && sequenceComplete && !focusing )
        {
            cameraXForm.localPosition = (GameManager.instance.orientation == ScreenOrientation.LandscapeLeft) ?
                new Vector3( 0, 0.7f, 0) : new Vector3( 0,0.93f,0);
        }
    }

    /// <summary>
    /// Recalculate the ortho size of our camera
    /// </summary>
    void CalculateOrthoSize()
    {
        float orthoSize = 0;

        // Screen dimensions
        float dW = Screen.width;
        float dH = Screen.height;

        float aspect = dW / dH;

        if ( GameManager.instance.orientation == ScreenOrientation.LandscapeLeft)
        {
            orthographicStartBaseWidth = orthoStartBase; // starting with 1024x768
            orthoSize = orthographicStartBaseWidth / aspect / 2;       // use half of size for ortho react
        }
        else
        {
            orthographicStartBaseWidth = orthoStartBase + Mathf.Lerp( orthoStartMin, orthoStartMax, aspect);
            orthoSize = (orthographicStartBaseWidth / 2) / aspect / 2f;       // use half of size for ortho react
        }
        startOrthoSize = orthoSize;

        if( !prizeIsCar )
        {
            if( GameManager.instance.orientation == ScreenOrientation.LandscapeLeft)
            {
                endOrthoSize = (orthoEndWidthCostumeLandscape) / aspect / 2;
                if (endOrthoSize < minEndOrthoSizeCostumeLandscape)
                    endOrthoSize = minEndOrthoSizeCostumeLandscape;
            }
            else
            {
                endOrthoSize = (orthoEndWidthCostumePortrait) / aspect / 2;
                if (endOrthoSize < minEndOrthoSizeCostumePortrait)
                    endOrthoSize = minEndOrthoSizeCostumePortrait;
            }
        }
        else
        {
            endOrthoSize = orthographicEndBaseWidth / aspect / 2;
            if( endOrthoSize < minEndOrthoSize )
                endOrthoSize = minEndOrthoSize;
        }

        // While focusing, FocusOnPrize drives the size, so it is left alone here.
        if( sequenceComplete )
            cam.orthographicSize = endOrthoSize;
        else if( !focusing )
            cam.orthographicSize = orthoSize;
    }

    void SetPrizePositions()
    {
        // Snaps each crate onto the anchor for the current orientation.
        var r = (GameManager.instance.orientation == ScreenOrientation.LandscapeLeft) ? LS_Pos : PT_Pos;

        for( int i = 0; i < PRIZE_COUNT; i++ )
        {
            prizeRoot[i].parent = r[i];
            prizeRoot[i].localPosition = Vector3.zero;
        }

        // Both flags are set only after a crate is picked, so selectedPrizeIndex is 0..2 here.
        // After the focus the camera follows the winner's offset through orientation changes.
        if(sequenceComplete || focusing)
        {
            effects.position = prizeRoot[selectedPrizeIndex].position;
            if(!focusing)
                cameraXForm.parent = prizeOffset[selectedPrizeIndex];
        }
    }

    void OnDisable()
    {
        GameManager.onOrientationChanged -= UpdateOrientation;
    }

    /// <summary>
    /// The crateOrder row is chosen by selectedPrizeIndex, and its first entry equals that index.
    /// The picked crate therefore opens first, and the other two open after secondCrateDelay and
    /// then thirdCrateDelay. DelayEffects runs alongside; with the default values the reveal, at
    /// 3.5 s, comes before the second crate opens at 5 s.
    /// </summary>
    IEnumerator PrizeOpeningSequence()
    {
        // Turn the sound emmitters on
        audioSource.SetActive( true );

        // Start delay before we make our effects visible
        StartCoroutine( DelayEffects() );

        // Determine the crate we need to open
        int[][] crateOrder = new int[][]
        {
            new int[] {0,1,2},
            new int[] {1,0,2},
            new int[] {2,1,0}
        };

        // Open the first box
        prizeAnimator[crateOrder[selectedPrizeIndex][0]].SetTrigger("Open");

        // Delay before the second box
        yield return new WaitForSeconds( secondCrateDelay );

        // Open the second box and delay before the third
        prizeAnimator[crateOrder[selectedPrizeIndex][1]].SetTrigger("Open");

        yield return new WaitForSeconds( thirdCrateDelay );

        // Open the final - winning box
        prizeAnimator[crateOrder[selectedPrizeIndex][2]].SetTrigger("Open");
    }

    /// <summary>
    /// Shows confetti for a delayed amount
    /// </summary>
    IEnumerator DelayEffects()
    {
        // Delay before showing effects
        yield return new WaitForSeconds( FXDelay );

        // Post notification that we're done revealing
        if (onPrizeRevealed != null)
            onPrizeRevealed();

        // Show the confetti
        effects.position = prizeRoot[selectedPrizeIndex].position;
        effects.gameObject.SetActive( true );

        // Turn the prize rotator on
        prizeRoot[selectedPrizeIndex].GetComponent<Rotator>().enabled = true;

        if(!prizeIsCar)
            prizeRoot[selectedPrizeIndex].Find("CarCrate/Doll").GetComponent<Animator>().SetTrigger("OnCostumeWon");

        // Delay just a bit more before focusing on the crate
        yield return new WaitForSeconds( focusDelay );
        // With the default values the focus starts 4.5 s after selection.
        StartCoroutine( FocusOnPrize() );
    }

    /// <summary>
    /// Focuses on the center the winning prize
    /// </summary>
    IEnumerator FocusOnPrize()
    {
        focusing = true;

        Vector3 startPos = cameraXForm.position;
        Vector3 endPos = prizeOffset[selectedPrizeIndex].position;

        // Costumes are framed slightly higher
        if (!prizeIsCar)
            endPos += (GameManager.instance.orientation == ScreenOrientation.LandscapeLeft) ? camOffsetLandscape : camOffsetPortrait;

        // w rises by deltaTime / transitionTime and is capped at 1, so a transitionTime of 0
        // finishes after one frame. The curve is sampled from 0 up to, but not at, 1. The closing
        // UpdateOrientation sets endOrthoSize once sequenceComplete is true.
        float w = 0;

        do
        {
            float val = transitionCurve.Evaluate(w);

            for (int i = 0; i < PRIZE_COUNT; i++)
                if (i != selectedPrizeIndex)
                    prizeRoot[i].localScale = Vector3.Lerp(Vector3.one, Vector3.zero, val);

            cameraXForm.position = Vector3.Lerp(startPos, endPos, val);
            cam.orthographicSize = Mathf.Lerp(startOrthoSize, endOrthoSize, val);
            // Keeps crates on their anchors each frame. Ortho size is not touched here because
            // focusing is true.
            UpdateOrientation();

            yield return null;

            w = Mathf.Min(1, w + Time.deltaTime / transitionTime);

        } while (w < 1);

        // Turn off other prize roots
        for( int i = 0; i < PRIZE_COUNT; i++ )
            if( i != selectedPrizeIndex )
                prizeRoot[i].gameObject.SetActive( false );

        // Done
        focusing = false;
        // Both flags change before UpdateOrientation, so it parents the camera to the winner and
        // applies endOrthoSize.
        sequenceComplete = true;

        UpdateOrientation();
    }

    /// <summary>
    /// Create the prize list
    /// </summary>
    void CreatePrizeList()
    {
        // Entries here carry only index and isCar; CreatePrizes fills in meshes.
        if (prizeIsCar)
        {
            VehicleInfo[] list = GameData.GetEligiblePrizeCars();

            availablePrizes = new List<PrizeInfo>(list.Length);

            for( int i = 0; i < list.Length; i++ )
            {
                PrizeInfo info = new PrizeInfo();
                info.isCar = true;
                info.index = list[i].index;
                availablePrizes.Add(info);
            }
        }
        else
        {
            CostumeItemInfo[] list = GameData.GetEligiblePrizeCostumes();

            availablePrizes = new List<PrizeInfo>(list.Length);

            for (int i = 0; i < list.Length; i++)
            {
                PrizeInfo info = new PrizeInfo();
                info.isCar = false;
                info.index = list[i].index;
                availablePrizes.Add(info);
            }
        }
    }

    public void CreatePrizes()
    {
        // Create the list of prizes to pick from
        CreatePrizeList();

        // Grab random prizes from the structure
        for( int i = 0; i < PRIZE_COUNT; i++ )
        {
            // Choose a random prize from the list
            if (availablePrizes.Count == 0) CreatePrizeList();
            // The upper bound is exclusive, so this is a valid list index.
            int selection = Random.Range(0, availablePrizes.Count);

            prizeInfo[i].meshes = availablePrizes[selection].meshes;
            prizeInfo[i].index = availablePrizes[selection].index;
            prizeInfo[i].isCar = availablePrizes[selection].isCar;

            availablePrizes.RemoveAt( selection );

            if (!prizeIsCar)
            {
                var costumePrefab = CostumeInfoSet.instance.data[prizeInfo[i].index].LoadPrefab();
                var prefab = Instantiate(costumePrefab);

                var meshes = prefab.GetComponentsInChildren<MeshFilter>();
                var costumeInfo = CostumeInfoSet.instance.data[prizeInfo[i].index];

                var dollObject = Resources.Load<GameObject>(costumeInfo.GetDollPath());
                currentUIPrize = Object.Instantiate(dollObject, crateRoot[i].position, crateRoot[i].rotation);

                // Skip meshes that sit under the head
                List<MeshFilter> partMesh = new List<MeshFilter>();
                // Doll meshes not parented under "Head" are matched by position to the costume
                // prefab's meshes. There must be at least as many of them as meshes.
                var uiPartMesh = currentUIPrize.GetComponentsInChildren<MeshFilter>();
                for (int p = 0; p < uiPartMesh.Length; ++p) {
                    if (uiPartMesh[p].transform.parent.name != "Head") {
                        partMesh.Add(uiPartMesh[p]);
                    }
                }

                for (int j = 0; j < meshes.Length; ++j)
                {
                    partMesh[j].sharedMesh = meshes[j].mesh;
                }

                currentUIPrize.name = ("Doll");

                currentUIPrize.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(costumeInfo.GetAnimationPath());

                Destroy(prefab);
            }
            else
            {
                var carPrefab = Resources.Load<GameObject>(VehicleInfoSet.instance.data[prizeInfo[i].index].GetPrefabPath());
                currentUIPrize = Instantiate(carPrefab, crateRoot[i].position, crateRoot[i].rotation);

                currentUIPrize.GetComponent<Vehicle>().rBody.isKinematic = true;
                currentUIPrize.GetComponent<Vehicle>().rBody.interpolation = RigidbodyInterpolation.None;
                currentUIPrize.GetComponent<Vehicle>().DisableEffects();
            }
            // Parented to the crate so the crate's animation carries the prize.
            currentUIPrize.transform.parent = crateRoot[i];

            prizeInfo[i].meshes = currentUIPrize.GetComponentsInChildren<MeshRenderer>();

            // Moved to the UI layer and hidden until the matching Prize_0N_Revealed event.
            int layer = LayerMask.NameToLayer("UI");

            for( int j = 0; j < prizeInfo[i].meshes.Length; j++ )
            {
                prizeInfo[i].meshes[j].gameObject.layer = layer;
                prizeInfo[i].meshes[j].enabled = false;
            }
        }
    }

    /// <summary>
    /// Applies last step's scale, then eases 45% toward the target. The 1.1 / 0.9 highlight applies
    /// only before a pick and with a gamepad; otherwise every crate heads back to 1.
    /// </summary>
    void UpdateSelectedScale()
    {
        for( int i = 0; i < PRIZE_COUNT; i++ )
        {
            prizeRoot[i].localScale = new Vector3(prizeScalers[i], prizeScalers[i], prizeScalers[i]);

            float val = 1;

            if( selectedPrizeIndex == -1 && Gamepad.UsingGamepad() )
            {
                val = gamepadSelectedPrize == i ? 1.1f : 0.9f;
            }
            
            prizeScalers[i] += (val - prizeScalers[i]) * 0.45f;
        }
    }

    void FixedUpdate()
    {
        UpdateSelectedScale();
    }

    void Update()
    {
        // If it's a costume, detect if the crate likely hit the floor and play anim
        if( !prizeIsCar && winningRoot != null && sequenceComplete)
        {
            // Above 165 degrees the crate is nearly reversed against world forward. playJumpBuffer
            // fires the trigger once per crossing and rearms below 165.
            float angle = Vector3.Angle(winningRoot.forward, Vector3.forward);

            if (playJumpBuffer == false && angle > 165)
            {
                winningRoot.Find("CarCrate/Doll").GetComponent<Animator>().SetTrigger("OnCostumeWon");
                playJumpBuffer = true;
            }

            if (angle < 165)
                playJumpBuffer = false
                    ;
        }

        if (!selectingEnabled)
            return;

        if( Gamepad.UsingGamepad() && selectedPrizeIndex == -1)
        {
            float val = Gamepad.GetAxis(Gamepad.Axis.D_PAD_X) + Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X);

            // The same 0.25 threshold moves the selection and releases the blocker.
            if (!gamepadRepeatedInputBlocker && Mathf.Abs(val) > 0.25f)
            {
                if (val < 0)
                    gamepadSelectedPrize--;
                else
                    gamepadSelectedPrize++;

                gamepadSelectedPrize = Mathf.Clamp(gamepadSelectedPrize, 0, 2);
                gamepadRepeatedInputBlocker = true;
            }

            if( gamepadRepeatedInputBlocker && Mathf.Abs(val) < 0.25f )
            {
                gamepadRepeatedInputBlocker = false;
            }

            if( !gamepadActionNotHeldDownOnStart && Gamepad.GetButtonDown(Gamepad.Button.ACTION))
            {
                selectedPrizeIndex = gamepadSelectedPrize;

                StartCoroutine( PrizeOpeningSequence() );
                // Root of the winning crate, watched by the flip check in Update.
                winningRoot = crateRoot[selectedPrizeIndex].parent;

                if ( onPrizeSelected != null )
                    onPrizeSelected();
            }

            if( gamepadActionNotHeldDownOnStart && Gamepad.GetButtonUp(Gamepad.Button.ACTION))
            {
                gamepadActionNotHeldDownOnStart = false;
            }
        }

        if (Input.touchCount > 0 && selectedPrizeIndex == -1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                Vector3 worldPoint = cam.ScreenToWorldPoint(Input.GetTouch(0).position);
                RaycastHit hit;

                // The camera is orthographic, so the ray starts at the touch's world point and
                // runs along camera forward. It reaches 200 units and includes trigger colliders.
                // touchID must be 0..2 and match its crate.
                if (Physics.Raycast(worldPoint, cameraXForm.forward, out hit,200, buttonMask, QueryTriggerInteraction.Collide))
                {
                    Touchable t = hit.transform.GetComponent<Touchable>();

                    if (t != null)
                    {
                        selectedPrizeIndex = t.touchID;
                        StartCoroutine(PrizeOpeningSequence());
                        winningRoot = t.transform.parent;

                        if (onPrizeSelected != null)
                            onPrizeSelected();
                    }
                }
            }
        }
    }

    void ShowPrizeMeshes( int index )
    {
        MeshRenderer[] meshes = prizeInfo[index].meshes;

        for (int j = 0; j < meshes.Length; j++)
        {
            meshes[j].enabled = true;
        }
    }

    /// <summary>
    /// Called from animation events to show the prize
    /// </summary>
    public void Prize_01_Revealed()
    {
        ShowPrizeMeshes(0);
    }

    /// <summary>
    /// Called from animation events to show the prize
    /// </summary>
    public void Prize_02_Revealed()
    {
        ShowPrizeMeshes(1);
    }

    /// <summary>
    /// Called from animation events to show the prize
    /// </summary>
    public void Prize_03_Revealed()
    {
        ShowPrizeMeshes(2);
    }
}
