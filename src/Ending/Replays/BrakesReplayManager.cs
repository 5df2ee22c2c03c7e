/*
 * Runs the ghost system as a single component added to the Global object: it decides each run
 * whether to record, play back a replay, or race a ghost replay while recording. Flags set between
 * runs pick the mode; StartRun consumes them, and the game start and end notifications start and
 * stop the replays. Game systems that draw random values (traffic, pickups, crash effects, world
 * seed) call back into it, so during playback or a challenge they get the stored values and the
 * current recording gets a copy. Update shows feedback texts and advances the active replays each
 * frame.
 */
using UnityEngine;
using System;


/// <summary>
/// Class to hook up logic to Ghosts
/// </summary>
public class BrakesReplayManager : MonoBehaviour {
    /// <summary>
    /// Created lazily by the instance getter; Create also registers all the game callbacks on the
    /// new component.
    /// </summary>
    private static BrakesReplayManager _instance = null;

    public static BrakesReplayManager instance {
        get {
            if (_instance == null) {
                Create();
            }
            return _instance;
        }
    }
    public static void Create() {
        _instance = Global.instance.gameObject.AddComponent<BrakesReplayManager>();
        _instance.CallbackSetup();
    }


    private enum State {
        Idle,   
        Recording,
        Playing,
        Challenging
    }

    public static BrakesReplay currentReplay {
        get {
            return instance.current;
        }
    }

    public static BrakesReplay ghostReplay {
        get {
            return instance.ghost;
        }
    }

    /// <summary>
    /// current is the replay being recorded or played; ghost is the replay being raced in a
    /// challenge.
    /// </summary>
    private BrakesReplay current = null;
    private BrakesReplay ghost = null;
    /// <summary>
    /// Set by the disable methods and read once by GetWorldBuilderSeed, which clears it.
    /// </summary>
    private static WorldBuilderRecordingInfo reviveWorldBuilderInfo = null;

    /// <summary>
    /// Index 0 is the start message, 1 the passed-ghost message, 2 the ghost-won message; each
    /// outcome sets both 1 and 2, so only one outcome is shown.
    /// </summary>
    private bool[] HaveShownFeedback = new bool[3];
    private bool bShouldUpdate = false;
    private State state;

    public bool revived = false;

    /// <summary>
    /// Next-run flags: they are true only between the "next" calls and StartRun, which resets them
    /// to false, false and true.
    /// </summary>
    private bool _bChallengeNext = false;
    public static bool bChallengeNext {
        get {
            return instance._bChallengeNext;
        }
        private set {
            instance._bChallengeNext = value;
        }
    }

    private bool _bReplayNext = false;
    public static bool bReplayNext {
        get {
            return instance._bReplayNext;
        }
        private set {
            instance._bReplayNext = value;
        }
    }

    private bool _bRecordNext = true;
    public static bool bRecordNext {
        get {
            return instance._bRecordNext;
        }
        private set {
            instance._bRecordNext = value;
        }
    }

    /// <summary>
    /// This function should be called after a game has been queued up 
    /// </summary>
    public static void StartRun() {
        // Priority is challenge, then replay, then record, and idle when all flags are false.
        if (bChallengeNext) {
            SetupChallengeMode();
        }
        else if (bReplayNext) {
            SetupPlayMode();
            // Viewing a replay drops any ghost and goes straight to the crashed screen with the UI
            // hidden.
            instance.ghost = null;
            HUDManager.instance.GoToScreen(HUDManager.Screen.Crashed);
            CommonScreen.instance.HideUI();
        }
        else if (bRecordNext) {
            SetupRecordMode();
            instance.ghost = null;
        }
        else {
            instance.state = State.Idle;
        }
        instance.ClearFeedbackText();
        bChallengeNext = false;
        bReplayNext = false;
        bRecordNext = true;
    }

    public static void NotifyOnGameStart() {
        // Recording and challenging also start the vehicle recorder; a challenge starts the ghost
        // as well and starts current a second time.
        if (PlayingReplay()) {
            instance.current.Start(0f);
        }
        if (RecordingReplay() || ChallengingReplay()) {
            instance.current.Start(0f);
            instance.current.ActivateVehicleRecorder();
        }
        if (ChallengingReplay()) {
            instance.ghost.Start(0.5f);

            //to add safety, record player again.  On challenges we can't know when the ghost crash occurs
            instance.current.Start(0f);
        }
    }

    /// <summary>
    /// This needs to be called when the game ends, or you don't like playing started in the middle of the game
    /// </summary>
    public static void NotifyOnGameEnd() {
        // Recorders are stopped before the replays themselves; the state is left Idle in every
        // case.
        if (RecordingReplay() || ChallengingReplay()) {
            instance.current.DeactivateRagdollRecorder();
            instance.current.DeactivateVehicleRecorder();
        }
        if (RecordingReplay() || PlayingReplay() || ChallengingReplay()) {
            instance.PlayerStop();
        }
        if (ChallengingReplay()) {
            instance.GhostStop();
        }
        instance.state = State.Idle;
    }

    public static void SetupRecordMode() {
        instance.state = State.Recording;
        // While reviving, the existing replay is kept, so the run continues into the same
        // recording.
        if (!GameManager.reviving) {
            instance.current = new BrakesReplay();
        }
        instance.current.SetupPlayerVehicle(true);
    }
    
    public static void SetupPlayMode() {
        instance.state = State.Playing;
        instance.current.SetupPlayerVehicle(false);
    }

    public static void SetupChallengeMode() {

        //this should never happen just in case
        if (instance.current == null) {
            SetupRecordMode();
            instance.ghost = null;
            return;
        }
        SetupRecordMode();
        // Called after SetupRecordMode, which has already set up the player vehicle.
        instance.ghost.SetupGhostVehicle();
        instance.state = State.Challenging;
    }

    private void Update() {
        // Feedback is checked before the replays advance; in a challenge both ghost and current
        // advance each frame.
        if (ChallengingReplay()) {
           UpdateChallengeFeedbackText();
        }
        if (PlayingReplay()) {  
            UpdateReplayFeedbackText();
        }     
        switch(state) {
            case State.Challenging:
                ghost.Update();
                current.Update();
                break;
            case State.Recording:
                current.Update();
                break;
            case State.Playing:
                current.Update();
                break;
            default:
                break;
        }
    }

    private void ClearFeedbackText() {
        instance.HaveShownFeedback[0] = false;
        instance.HaveShownFeedback[1] = false;
        instance.HaveShownFeedback[2] = false;
    }

    private void UpdateChallengeFeedbackText() {
        if (GameManager.gameStarted && !HaveShownFeedback[0]) {
            if (ghost.UsingDefaultName()) {
                CommonScreen.instance.DisplayFeedbackText(
                    Translation.Get("ghosts.yourghost.start"));
            }
            else {
                CommonScreen.instance.DisplayFeedbackText(
                    Translation.Format("ghosts.player.start", new object[] { ghost.name }));
            }
            HaveShownFeedback[0] = true;
        }
        // The player passed the ghost once the player's distance exceeds the ghost's recorded
        // distance.
        if (GameData.travelledDistance > ghost.distance && !HaveShownFeedback[1]) {
            if (ghost.UsingDefaultName()) {
                CommonScreen.instance.DisplayFeedbackText(
                    Translation.Get("ghosts.yourghost.defeated"));
            }
            else {
                CommonScreen.instance.DisplayFeedbackText(
                    Translation.Format("ghosts.player.defeated", new object[] { ghost.name }));
            }
            HaveShownFeedback[1] = true;
            HaveShownFeedback[2] = true;
        }
        // The ghost wins when the player's driver shows dizzy stars while the game is not over and
        // the player is still behind.
        if (GameManager.instance.playerVehicle.myDriver.starsCreated &&
            !GameManager.gameOver &&
            GameData.travelledDistance < ghost.distance &&
            !HaveShownFeedback[2]) {
            if (ghost.UsingDefaultName()) {
                CommonScreen.instance.DisplayFeedbackText(
                    Translation.Get("ghosts.yourghost.wins"));
            }
            else {
                CommonScreen.instance.DisplayFeedbackText(
                    Translation.Format("ghosts.player.wins", new object[] { ghost.name }));
            }
            HaveShownFeedback[1] = true;
            HaveShownFeedback[2] = true;
        }
    }

    private bool CurrentIsRecorder() {
        return RecordingReplay() || ChallengingReplay();
    }

    private void UpdateReplayFeedbackText() {
        if (GameManager.gameStarted && !HaveShownFeedback[0]) {
            CommonScreen.instance.DisplayFeedbackText(
                Translation.Get("ghosts.replay"));
           HaveShownFeedback[0] = true;
        }
    }

    public static bool PlayingReplay() {
        return instance.state == State.Playing;
    }

    public static bool ChallengingReplay() {
        return instance.state == State.Challenging;
    }

    public static bool RecordingReplay() {
        return instance.state == State.Recording;
    }

    public static bool SystemIdle() {
        return instance.state == State.Idle;
    }

    public static void ChallengeThisReplayNext(BrakesReplay replay) {
        instance.ghost = replay;
        // Reset rewinds the replay's seed and pickup cursors so the next run reads them from the
        // start.
        replay.Reset();
        bChallengeNext = true;
        bReplayNext = false;
        bRecordNext = true;
    }

    public static void ViewThisReplayNext(BrakesReplay replay) {
        instance.current = replay;
        replay.Reset();
        bChallengeNext = false;
        bReplayNext = true;
        bRecordNext = true;
    }

    public static void DisableRecordingNextRun() {
        // Keeps the world info for a revive, then clears both replays and all flags, so StartRun
        // goes Idle.
        reviveWorldBuilderInfo = instance.current.worldBuilderInfo;
        instance.current = null;
        instance.ghost = null;
        bChallengeNext = false;
        bReplayNext = false;
        bRecordNext = false;
    }

    /// <summary>
    /// Debug function.
    /// </summary>
    public static void TestDisableRecordingNextRun() {
        // Like DisableRecordingNextRun, but keeps current.
        reviveWorldBuilderInfo = instance.current.worldBuilderInfo;
        instance.ghost = null;
        bChallengeNext = false;
        bReplayNext = false;
        bRecordNext = false;
    }

    private void CallbackSetup() {
        // Events are added with +=; the PickupManager and WorldBuilder delegates are assigned,
        // replacing any earlier handler.
        Vehicle.onVehicleCrashNotifyGhostRecording += RecordPlayerCrash;
        Driver.onStopRecordingGhost += PlayerStop;
        Driver.OnBecameRestedForGhost += NotifyOnRested;
        TrafficSpawner.onGetSeed += HandleGetTrafficSeed;
        TrafficSpawner.onSetSeed += AddTrafficSeedToCurrent;
        CrashEffectPickup.onHandleGetSeedForCrashEffectPickup += HandleGetSeedForCrashEffectPickup;
        CrashEffectPickup.onHandleGetReplayCrashEffect += HandleGetReplayCrashEffect;
        CrashEffectPickup.onHandleSetReplayCrashEffect += AddCrashEffectPickupToCurrent;
        GameManager.onGameStarted += NotifyOnGameStart;
        PickupManager.onHandlePercentilesAfter = instance.AddPickupToCurrent;
        PickupManager.onHandlePercentilesBefore = instance.HandleGetPickup;
        WorldBuilder.GetRNGSeed = GetWorldBuilderSeed;
    }

    public void RecordPlayerCrash() {
        if (!CurrentIsRecorder()) {
            return;
        }
        // Turns on the ragdoll recorder and records a frame right away, so the crash moment is
        // captured.
        current.ActivateRagdollRecorder();
        current.RecordFrame();
    }

    public void PlayerStop() {
        if (current != null) {
            current.Stop();
        }
    }

    public void GhostStop() {
        ghost.Stop();
    }

    private void NotifyOnRested() {
        if (!CurrentIsRecorder()) {
            return;
        }
        // Only the first rest is kept, as seconds since the replay started.
        if (current.torsoRestedTimestamp < 0) {
            current.torsoRestedTimestamp = Time.time - current.timestampAtStart;
        }
    }

    private int HandleGetPickup() {
        // bChallengeNext and bReplayNext cover calls made before StartRun resets the flags.
        if (ChallengingReplay() || bChallengeNext) { 
            int r = ghost.GetNextPickup();

	    // ghost will return -1 if it has no more pickups;
	    // add this to the current replay so it doesn't desync
	    if (r >= 0) {
		    AddPickupToCurrent(r);
	    }
            return r;
        } 
        else if (PlayingReplay() || bReplayNext) {
            // Plain playback draws from the loaded replay without adding anything.
            return current.GetNextPickup();
        } 
        return -1;
    }

    private void AddPickupToCurrent(int id) {
        if (!CurrentIsRecorder()) {
            return;
        }
        current.AddPickup(id);
    }

    public void HandleGetSeedForCrashEffectPickup(ref int seed, int range) {
        // Idle runs get a fresh value; Random.Range over ints excludes the upper bound, so range 4
        // gives 0 to 3.
        if (!RecordingReplay() && !ChallengingReplay() && !PlayingReplay()) {
            seed = UnityEngine.Random.Range(0, range);
            return;
        }
        // Recording draws and stores a new offset, a challenge copies the ghost's, and playback
        // reuses the loaded one.
        if (RecordingReplay()) {
            current.CrashEffectPickupStartIter = UnityEngine.Random.Range(0, range);
        }
        else if (ChallengingReplay()) {
            current.CrashEffectPickupStartIter = ghost.CrashEffectPickupStartIter;
        }
        seed = current.CrashEffectPickupStartIter;
    }

    public int HandleGetReplayCrashEffect() {
        // Same flag logic as HandleGetPickup, for crash-effect pickups.
        if (ChallengingReplay() || bChallengeNext) {
            int r = ghost.GetNextCrashEffectPickup();

	    // ghost will return -1 if it has no more pickups;
	    // add this to the current replay so it doesn't desync
	    if (r >= 0) {
		    AddCrashEffectPickupToCurrent(r);
	    }
            return r;
        }
        else if (PlayingReplay() || bReplayNext) {
            return current.GetNextCrashEffectPickup();
        }
        return -1;
    }

    private void AddCrashEffectPickupToCurrent(int id) {
        if (!CurrentIsRecorder()) {
            return;
        }
        current.AddCrashEffectPickup(id);
    }

    private int HandleGetTrafficSeed() {
        // Same flag logic as HandleGetPickup, for traffic seeds.
        if (ChallengingReplay() || bChallengeNext) {
            int r = ghost.GetNextTrafficSeed();

	    // ghost will return -1 if it has no more seeds;
	    // add this to the current replay so it doesn't desync
	    if (r >= 0) {
		    AddTrafficSeedToCurrent(r);
	    }
            return r;
        }
        else if (PlayingReplay() || bReplayNext) {
            return current.GetNextTrafficSeed();
        }
        return -1;
    }

    private void AddTrafficSeedToCurrent(int id) {
        if (!CurrentIsRecorder()) {
            return;
        }
        current.AddTrafficSeed(id);
    }

    public static int GetThemeForGhost() {
        // A fixed ghost theme is copied into the current recording, creating that recording first
        // if it does not exist yet; -1 means a random theme.
        if (bChallengeNext) {
            int r =  instance.ghost.themeID;
            if (r >= 0) {
                if (instance.current == null) {
                    SetupRecordMode();
                }
                instance.current.themeID = r;
            }
            return r;
        }
        else if (bReplayNext) {
            return instance.current.themeID;
        }
        return -1;
    }

    public void AddClaimedPickupToCurrent(int pickupid, float duration) {
        if (!CurrentIsRecorder()) {
            return;
        }
        current.AddClaimedPickup(pickupid, duration);
    }

    public static void SpawnFx(FXManager.FXType fx, Vector3 position, Quaternion rotation) {
        // Nothing is added after a revive or when no recording is running.
        if (!instance.CurrentIsRecorder() || instance.revived) {
            return;
        }
        instance.current.AddFxItem((int)fx, position, rotation);
    }

    public static void SpawnFx(FXManager.FXType fx, Vector3 position, Quaternion rotation, Vector3 velocity) {
        if (!instance.CurrentIsRecorder() || instance.revived) {
            return;
        }
        instance.current.AddFxItem((int)fx, position, rotation, velocity);
    }


    /// <summary>
    /// Sets correct seed if a replay exists
    /// </summary>
    public static void GetWorldBuilderSeed() {
        // Uses the ghost's world info for a challenge, then the current replay's for a replay
        // view, then the stored revive info; with none, the seed is -1 and both hashes are null.
        int seed = -1;
        string hash = null;
        string propHash = null;
        WorldBuilderRecordingInfo info = null;
        if (bChallengeNext) {
            info = instance.ghost.worldBuilderInfo;
        }
        else if (bReplayNext) {
            info = instance.current.worldBuilderInfo;
        }
        else if (GameManager.reviving) {
            info = reviveWorldBuilderInfo;
        }
        // Cleared on every call, so revive info applies to one world build only.
        reviveWorldBuilderInfo = null;

        if (info != null) {
            seed = info.seed;
            hash = info.rulesHash;
            propHash = info.propRulesHash;
        }

        WorldBuilder.rngSeed = seed;
        WorldBuilder.rulesHash = hash;
        WorldBuilder.propRulesHash = propHash;
    }
}
