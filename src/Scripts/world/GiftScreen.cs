/*
 * Runs the seasonal gift reveal: on enable it gathers every locked premium vehicle and locked
 * costume, picks one at random and loads it hidden under a gift UI, or marks the present collected
 * and returns to the end screen when nothing is left. Opening the gift plays an animation whose
 * event calls OpenGift, which unlocks and saves the prize, shows its name and zooms the camera
 * toward it. The collecting, collected and zoomed flags make the gift open only once and switch
 * CalculateOrthoSize between feeding the zoom coroutine and moving the camera directly. Accept
 * equips the prize and reloads a scene, while Back only leaves to the end screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class GiftScreen : MonoBehaviour {

    private Transform resultBanner;
    private Text giftLabel;
    private Button accept;
    private Button back;
    /// <summary>
    /// collecting is set while the open animation plays, collected after OpenGift, zoomed once
    /// ZoomIn finishes.
    /// </summary>
    private bool collecting;
    private bool collected;
    private bool zoomed;
    /// <summary>
    /// Index into the vehicle table when giftIsCar, otherwise into the costume table.
    /// </summary>
    private int selection = -1;

    public GameObject giftUIObj;
    private GameObject giftUI;
    private GameObject gift;
    private Animator giftAnim;
    private string giftName;
    private bool giftIsCar;

    private Camera cam;
    private Transform camXForm;
    public AnimationCurve zoomCurve;
    private GameObject greetingsBanner;

    /// <summary>
    /// Holds vehicle indices first, then costume indices; the vehicle count from Init splits the
    /// two ranges.
    /// </summary>
    System.Collections.Generic.List<int> prizePool = new System.Collections.Generic.List<int>();
    private bool allVehiclesCollected;
    private bool allCostumesCollected;


    private float orthoSize;
    private float camYPos;


    /// <summary>
    /// Camera targets for the zoom, chosen by orientation and by whether the prize is a vehicle.
    /// </summary>
    private float vehicleOrthoPortrait = 7.0f;
    private float vehicleOrthoLandscape = 6.0f;
    private float vehicleYPosPortrait = 2.0f;
    private float vehicleYPosLandscape = 2.5f;

    private float costumeOrthoPortrait = 2.5f;
    private float costumeOrthoLandscape = 4f;
    private float costumeYPosPortrait = 1.9f;
    private float costumeYPosLandscape = 2.1f;

    void Awake() {
        resultBanner = transform.Find("ResultBanner");
        giftLabel = resultBanner.Find("Text").GetComponent<Text>();
        accept = transform.Find("Accept").GetComponent<Button>();
        accept.onClick.AddListener(UsePrize);
        back = transform.Find("Back").GetComponent<Button>();
        back.onClick.AddListener(OnBackPressed);
        transform.Find("OpenGift").GetComponent<Button>().onClick.AddListener(CollectGift);
        greetingsBanner = transform.Find("GreetingsBanner").gameObject;
    }

    void OnEnable() {
        giftUI = Instantiate(giftUIObj);

        // With no prize left the season's present is still marked collected and saved before going
        // to the end screen.
        if ( !Init() ) {
            GameData.SetPresentForSeasonCollected();
            GameData.Save();
            HUDManager.instance.GoToEndScreen();
        }
       
        // Routes the gift animation's events to this object so OpenGift can be called.
        giftUI.GetComponentInChildren<AE_SendMessage>().reciever = gameObject;

        giftAnim = giftUI.GetComponentInChildren<Animator>();

        cam = giftUI.GetComponentInChildren<Camera>();
        camXForm = cam.transform;

        GameManager.onOrientationChanged += CalculateOrthoSize;
        CommonScreen.instance.ToggleDistances( false );
        CommonScreen.instance.endScreenfade.SetActive( false );
        Gamepad.SetFirstButtonForNavigation( accept );
        Fader.instance.FadeIn( 0.2f, false );
    }

    void OnDisable() {
        if ( giftUI ) {
            Destroy( giftUI );
        }
        CommonScreen.instance.ToggleDistances( true );
        CommonScreen.instance.endScreenfade.SetActive( true );
        GameManager.onOrientationChanged -= CalculateOrthoSize;
    }

    /// <summary>
    /// Returns false only when no vehicle or costume can be won; otherwise the chosen prize is
    /// created inactive under its spawn point.
    /// </summary>
    private bool Init() {
        collecting = collected = zoomed = false;
        prizePool.Clear();

        Transform spawnPoint = null;

        // Pick prize
        VehicleInfo[] vehicles = VehicleInfoSet.instance.data;

        for ( int v = 0; v < vehicles.Length; v++ ) {
            // Excludes owned vehicles, the current vehicle, non-premium vehicles and index 0.
            if ( GameData.GetVehicleAvailable(v) || v == GameData.GetVehicle() || !vehicles[v].premium || v == 0 ) {
                continue;
            }

            prizePool.Add( v );
        }

        int vehicleCount = prizePool.Count;
        allVehiclesCollected = vehicleCount == 0;

        CostumeItemInfo[] costumes = CostumeInfoSet.instance.data;
        for ( int c = 0; c < costumes.Length; c++ ) {
            // Excludes index 0, the default costume, owned costumes, the costume the current
            // driver wears, and any costume with a special ability.
            if ( c == 0 || c == CostumeInfoSet.DEFAULT_COSTUME || GameData.GetCostumeAvailable(c) || GameData.GetCostume(GameData.GetDriver() ) == c
                || CostumeInfoSet.instance.GetCostume(c).specialAbility != CrashEffect.Effect.None)
            {
                continue;
            }

            prizePool.Add( c );
        }

        // Costumes in the pool are the total minus the vehicles added first.
        allCostumesCollected = ( prizePool.Count - vehicleCount == 0 );

        if ( prizePool.Count == 0 ) {
            return false;
        }

        if ( allVehiclesCollected ) {
            giftIsCar = false;

        }
        else if ( allCostumesCollected ) {
            giftIsCar = true;

        }
        else {
            // With both kinds available the choice is a coin flip; otherwise the only remaining
            // kind is used.
            giftIsCar = Random.value < 0.5f;
        }

        if ( giftIsCar ) {
            // Random.Range with ints excludes its upper bound. Example: pool [5,9,2,7] with
            // vehicleCount 2 picks 5 or 9 for a car, and positions 2 to 3, giving 2 or 7, for a
            // costume.
            selection = prizePool[Random.Range(0, vehicleCount)];

            VehicleInfo vInfo = vehicles[selection];

            gift = Instantiate( Resources.Load<GameObject>( vInfo.GetPrefabPath() ) );

            Vehicle v = gift.GetComponent<Vehicle>();
            v.DisableEffects();
            // Left free under physics for display until SetVehicleKinematic freezes it one second
            // after opening.
            v.rBody.constraints = RigidbodyConstraints.None;
            v.rBody.interpolation = RigidbodyInterpolation.None;

            giftName = vInfo.getVehicleName();

            spawnPoint = giftUI.transform.Find("FX/SpawnPointVehicles");
        }
        else {
            selection = prizePool[Random.Range(vehicleCount, prizePool.Count)];
            CostumeItemInfo cItem = costumes[selection];

            gift = cItem.ApplyCostume( Instantiate( Resources.Load<GameObject>( cItem.GetDollPath() ) ) );
            gift.GetComponent<Animator>().runtimeAnimatorController = Resources.Load< RuntimeAnimatorController>( cItem.GetAnimationPath() );

            giftName = cItem.label;

            spawnPoint = giftUI.transform.Find("FX/SpawnPointCostumes");
        }

        // Keeps the prefab's local transform, so it sits relative to the spawn point.
        gift.transform.SetParent( spawnPoint, false );

        // Make sure it's set to UI layer
        MeshFilter[] meshes = gift.GetComponentsInChildren<MeshFilter>();
        // Puts the prize on this screen's layer so the gift camera renders it.
        for ( int m = 0; m < meshes.Length; m++ ) {
            meshes[m].gameObject.layer = gameObject.layer;
        }

        // Hide until open animation is complete
        gift.SetActive(false);
        return true;
    }

    /// <summary>
    /// Ignores presses during or after opening; the Open animation's event then calls OpenGift.
    /// </summary>
    public void CollectGift() {
        if ( collecting || collected ) {
            return;
        }

        // Sound
        AudioManager.instance.PlaySoundEffect( AudioManager.SoundType.UI_Select );

        collecting = true;
        giftUI.transform.Find("Audio").GetComponent<AudioSource>().Play();
        giftAnim.SetTrigger("Open");
    }

    // Called from animation clip's first key: AE_SendMessage
    private void OpenGift() {
        // Next phase of unboxing
        collecting = false;
        // The prize is unlocked and saved here, on opening, before the player accepts or goes
        // back.
        collected = true;

        gift.SetActive(true);
        // The rotator found on the gift's parents spins the prize for display.
        gift.GetComponentInParent<Rotator>().enabled = true;

        if ( giftIsCar ) {
            StartCoroutine( SetVehicleKinematic( gift.GetComponent<Vehicle>().rBody ) );
            GameData.SetVehicleUnlocked(selection);
        }
        else {
            StartCoroutine( CostumeGiftJumpAnim() );
            GameData.SetCostumeUnlocked(selection);
        }
        GameData.SetPresentForSeasonCollected();
        GameData.Save();

        transform.Find("Text_YouWon").gameObject.SetActive(true);
        greetingsBanner.SetActive(false);
        accept.gameObject.SetActive( true );
        back.gameObject.SetActive( true );
        giftLabel.gameObject.SetActive( true );
        resultBanner.gameObject.SetActive( true );
        giftLabel.text = giftName.ToUpper();

        StartCoroutine( ZoomIn() );
    }

    private void Update() {
        if ( !collecting && !collected && Gamepad.GetButtonDown( Gamepad.Button.ACTION ) ) {
            CollectGift();
        }
    }

    private System.Collections.IEnumerator SetVehicleKinematic(Rigidbody rb) {
        float startTime = Time.time;
        // Waits one second of scaled game time.
        while ( (Time.time - startTime) < 1.0f ) {
            yield return null;
        }

        rb.isKinematic = true;
    }

    /// <summary>
    /// Loops until stopped: each time the spinning doll turns more than 150 degrees from world
    /// forward it plays the win animation once, then re-arms after the angle drops below 150. The
    /// starting direction of Vector3.right gives 90 degrees, so the first frame only disarms.
    /// </summary>
    private System.Collections.IEnumerator CostumeGiftJumpAnim() {
        bool playJumpBuffer = true;
        gift.transform.parent.forward = Vector3.right; // Set initial direction before it ever renders

        Animator anim = gift.GetComponent<Animator>();
        while ( true ) {
            float angle = Vector3.Angle(Vector3.forward, gift.transform.forward);
            if ( !playJumpBuffer && angle > 150 ) {
                anim.SetTrigger("OnCostumeWon");

                playJumpBuffer = true;
            }

            if ( angle < 150) {
                playJumpBuffer = false;
            }

            yield return null;
        }
    }

    private System.Collections.IEnumerator ZoomIn() {
        float orthoStart = cam.orthographicSize;
        float camYStart = camXForm.position.y;

        float t = 0;
        // Takes about one second since t advances by frame time; targets are recomputed each frame
        // so an orientation change mid-zoom retargets it.
        while ( t < 1 ) {
            CalculateOrthoSize();
            float eval = zoomCurve.Evaluate(t);
            cam.orthographicSize = Mathf.Lerp(orthoStart, orthoSize, eval);
            camXForm.position = new Vector3(camXForm.position.x, Mathf.Lerp(camYStart, camYPos, eval), camXForm.position.z);
            t += Time.deltaTime;
            yield return null;
        }

        zoomed = true;
    }

    /// <summary>
    /// Does nothing before the gift is opened; during the zoom it only updates the targets ZoomIn
    /// lerps toward, and after the zoom it snaps the camera, which is how orientation changes are
    /// applied later.
    /// </summary>
    private void CalculateOrthoSize() {
        if ( !collected ) {
            return;
        }
        float targetOrtho;
        float targetPosY;

        if (GameManager.instance.orientation == ScreenOrientation.Landscape) {
            targetOrtho = giftIsCar ? vehicleOrthoLandscape : costumeOrthoLandscape;
            targetPosY = giftIsCar ? vehicleYPosLandscape : costumeYPosLandscape;
        }
        else {
            targetOrtho = giftIsCar ? vehicleOrthoPortrait : costumeOrthoPortrait;
            targetPosY = giftIsCar ? vehicleYPosPortrait : costumeYPosPortrait;
        }

        if ( !zoomed ) {
            orthoSize = targetOrtho;
            camYPos = targetPosY;
        }
        else {
            cam.orthographicSize = targetOrtho;
            camXForm.position = new Vector3(camXForm.position.x, targetPosY, camXForm.position.z);
        }
    }

    /// <summary>
    /// Stopping coroutines ends the endless costume animation before the scene reload.
    /// </summary>
    private void UsePrize() {
        StopAllCoroutines();

        if ( giftIsCar ) {
            GameData.CancelTrial();
            GameData.SetVehicle( selection );

            Analytics.VehicleSelected(selection);
        }
        else {
            // Claim and start restart
            int driver = CostumeInfoSet.instance.data[selection].driver;
            GameData.SetCostume( driver, selection );
            GameData.SetDriver(driver);

            Analytics.CostumeSelected(selection);
        }

        GameData.Save();

        AudioManager.instance.PlaySoundEffect( AudioManager.SoundType.UI_Select );

        // A won costume sends the player to vehicle selection once the trial is complete; every
        // other case restarts the run with a new theme.
        if ( !giftIsCar && GameData.IsTrialComplete() ) {
            GameManager.instance.LoadVehicleSelectionScene( changeTheme: true, noFade: false );
        }
        else {
            GameManager.instance.Restart( changeTheme: true, noFade: false );
        }
    }

    /// <summary>
    /// The prize stays unlocked from OpenGift but is not equipped.
    /// </summary>
    private void OnBackPressed() {
        StopAllCoroutines();

        Destroy( giftUI );

        HUDManager.instance.GoToEndScreen();

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
        AudioManager.instance.DipMusic();
    }
}
