/*
 * Records and replays one run of the player's vehicle, its ragdoll driver, steering input, effects
 * and pickups, and saves it as a binary ghost file. The file has an uncompressed header of run
 * metadata and world-generation info, a data section, and a footer marker; save and load must keep
 * identical field order. Setup methods pick the vehicle to drive, either the player's own vehicle
 * or a spawned ghost copy, create the recording streams and point them at it. Traffic seeds and
 * crash-effect pickups are kept as lists read through cursors, so a played-back run draws the same
 * random choices in the same order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// class to contain saving and loading logic for ghosts
/// </summary>
public class BrakesReplay : BaseReplay {
    /// <summary>
    /// Written at the start of the header and again as the footer; a load fails if either read does
    /// not match.
    /// </summary>
    private const uint MAGIC_NONCE = 0xF017FAFF;
    /// <summary>
    /// LoadHeader needs the major version to match exactly and accepts a minor version up to this
    /// one.
    /// </summary>
    private const ushort VERSION_MAJOR = 2;
    private const ushort VERSION_MINOR = 0;            

    private RigidBodyRecordingStream vehicleRecorder;
    private RagdollRecordingStream ragdollRecorder;
    private GenericRecordingStream<float, Vehicle> steeringRecorder;
    /// <summary>
    /// Offset chosen for crash-effect pickups while recording, or copied from the ghost while
    /// challenging; saved in 16 bits.
    /// </summary>
    public int CrashEffectPickupStartIter;

    public Vehicle ghostVehicle;
    /// <summary>
    /// Compared with DefaultGhostName to choose between the "your ghost" and the named-player
    /// feedback texts.
    /// </summary>
    public string name = DefaultGhostName; //optional name
    public const string DefaultGhostName = "Ghost";
    public float distance;
    public int vehicleID;
    public int driverID;
    public int costumeID;
    /// <summary>
    /// -1 stands for a random theme; GetThemeName shows "Random" for it.
    /// </summary>
    public int themeID = -1;
    public bool bBigHead;
    public float crashTimestamp;
    /// <summary>
    /// Seconds from playback start to the driver's first rest; it stays -1 until the manager
    /// records a rest, and playback fires the rest event only for positive values.
    /// </summary>
    public float torsoRestedTimestamp = -1f;
    private bool bTorsoRested;

    public WorldBuilderRecordingInfo worldBuilderInfo = new WorldBuilderRecordingInfo();
    /// <summary>
    /// Seeds handed out in spawn order; trafficSeedCurrent is the read cursor during playback and
    /// equals the count while recording.
    /// </summary>
    public List<int> trafficSeeds = new List<int>(20);
    private int trafficSeedCurrent = 0;
    /// <summary>
    /// Same cursor scheme as trafficSeeds, for crash-effect pickups.
    /// </summary>
    public List<int> crashEffectReplayPickups = new List<int>(5);
    private int crashEffectReplayPickupsCurrent = 0;

    public Vehicle target;

    /// <summary>
    /// Hooks per-frame callbacks that run only for the player's own replay, never for a ghost copy.
    /// </summary>
    public BrakesReplay() {
        Reset();

        onAfterPlayFrame += () => {
            if (!bGhost) {
                UpdateClaimedPickups();
                // check for "torso rested" event
                float playbackTime = Time.time - timestampAtStart;
                if (!bTorsoRested && torsoRestedTimestamp > 0 && playbackTime > torsoRestedTimestamp) {
                    bTorsoRested = true;
                    if (Driver.OnBecameRested != null) {
                        Driver.OnBecameRested();
                    }
                }
            }
        };

        onAfterRecordFrame += () => {
            if (!bGhost) {
                // Copied on every recorded frame so the distance written to the header is the
                // latest one.
                distance = GameData.travelledDistance;
            }
        };
    }

    /// <summary>
    /// reset ghost to its default state
    /// </summary>
    override public void Reset() {
        // Rewinds both cursors so a loaded replay can be played or challenged again from its first
        // seed, and clears ghostVehicle so bGhost reads false until SetupGhostVehicle runs.
        base.Reset();
        trafficSeedCurrent = 0;
        crashEffectReplayPickupsCurrent = 0;
        ghostVehicle = null;
        bTorsoRested = false;
        // Replaced on every reset, so an interstitial can follow each playback, gated by the
        // remote setting.
        onAfterPlaybackComplete = () => {
            if (RemoteSettingManager.Instance.isShowInterstitial) {
                ChannelManager.Instance.interstitialShowCallback = () => {
                    TalkingDataPlugin.TrackEvent ("replay_show");
                };
                ChannelManager.Instance.ShowInterstitial(false);
            }
        };
    }

    /// <summary>
    /// return true if the ghost is loaded with a recording
    /// </summary>
    public bool bGhost {
        get {
            return ghostVehicle != null;
        }
    }



    //////////////////////////////////////////////////////////////////////////////////////////////
    //                                                                                          //
    //  Begin serialization logic                                                               //
    //                                                                                          //
    //////////////////////////////////////////////////////////////////////////////////////////////

    public static int GetHeaderLength() {
        // Fixed header size reported to callers.
        return 96;
    }

    /// <summary>
    /// Header is written whenever GameData.SaveGhost is called
    /// Header does not use compression
    /// </summary>
    protected override void SaveHeader(Stream output) {
        // Field order here must match LoadHeader read for read.
        BinaryWriter bout = new BinaryWriter(output);



        bout.Write(MAGIC_NONCE);
        bout.Write(VERSION_MAJOR);
        bout.Write(VERSION_MINOR);
        // Seconds since the Unix epoch in UTC, stored as an unsigned 32-bit value.
        bout.Write((uint) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        bout.Write(distance);
        // The three IDs and the theme are narrowed to 16 bits, so their values must fit in 16 bits
        // to read back unchanged.
        bout.Write((ushort) vehicleID);
        bout.Write((ushort) driverID);
        bout.Write((ushort) costumeID);
        bout.Write((short) themeID);
        // World-generation seed and rules hashes follow the fixed fields; LoadHeader reads them
        // back and checks the rules can load.
        worldBuilderInfo.Write(bout);
    }

    protected override void SaveFooter(Stream output) {
        BinaryWriter bout = new BinaryWriter(output);
        bout.Write(MAGIC_NONCE);
    }

    /// <summary>
    /// Data is written to a RecorderStream when GameData.SaveGhost is called
    /// Data uses zstd compression - see DraranorCompression.cs for more information
    /// </summary>
    protected override void SaveData(Stream output) {
        // Order must match LoadData exactly; frameCount is written before the recorders because
        // the steering reader uses it as its frame count.
        BinaryWriter bout = new BinaryWriter(output);

        bout.Write(bBigHead);
        bout.Write(crashTimestamp);
        // Stored in 16 bits, so it round-trips only up to 65535 frames.
        bout.Write((ushort) frameCount);
        bout.Write(torsoRestedTimestamp);
        bout.Write((ushort) CrashEffectPickupStartIter);
        ReplayFunctions.WriteInt32List(trafficSeeds, bout);
        ReplayFunctions.WriteInt16List(crashEffectReplayPickups, bout);
        WriteTimeStamps(bout);

        vehicleRecorder.Write(bout);
        steeringRecorder.Write(bout);
        ragdollRecorder.Write(bout);
        WriteFxSystem(bout);
        WritePickupSystem(bout);
    }

    /// <summary>
    /// Reads Header from input stream
    /// </summary>
    protected override bool LoadHeader(BinaryReader bin, 
                                              out ushort versionMajor, out ushort versionMinor) {

        // A wrong marker means the stream is not a ghost file; both version outputs are zeroed
        // before returning false.
        uint magicNonce = bin.ReadUInt32();
        if (magicNonce != MAGIC_NONCE) {
            versionMajor = 0;
            versionMinor = 0;
            return false;
        }

        versionMajor = bin.ReadUInt16();
        versionMinor = bin.ReadUInt16();
        // Example with version 2.0: a 2.0 file loads, 3.0 fails with WrongVersion, 2.1 fails with
        // NewerVersion.
        if (versionMajor != VERSION_MAJOR) {
            lastError = Error.WrongVersion;
            return false;
        }
        if (versionMinor > VERSION_MINOR) {
            lastError = Error.NewerVersion;
            return false;
        }

        // Read so the stream is positioned at the distance field.
        uint timestamp = bin.ReadUInt32();
        distance = bin.ReadSingle();
        vehicleID = bin.ReadInt16();
        driverID = bin.ReadInt16();
        costumeID = bin.ReadInt16();
        themeID = bin.ReadInt16();
        worldBuilderInfo.Read(bin);
        // Fails the load when the stored rules hashes do not pass the world builder's check.
        if (!worldBuilderInfo.VerifyRulesCanLoad()) {
            lastError = Error.RulesHashError;
            return false;
        }

        return true;
    }

    protected override bool LoadFooter(BinaryReader bin, ushort versionMajor, ushort versionMinor) {
        if (bin.ReadUInt32() != MAGIC_NONCE) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reads Data from input stream, after zstd decompression
    /// </summary>
    protected override bool LoadData(BinaryReader bin, ushort versionMajor, ushort versionMinor) {
        // Mirrors SaveData field for field.
        bBigHead = bin.ReadBoolean();
        crashTimestamp = bin.ReadSingle();
        // Must be read before the steering recorder's Read, which loops frameCount times.
        frameCount = bin.ReadUInt16();
        torsoRestedTimestamp = bin.ReadSingle(); //torsoRestedTimestamp
        CrashEffectPickupStartIter = bin.ReadInt16();
        ReplayFunctions.ReadInt32List(trafficSeeds, bin);
        ReplayFunctions.ReadInt16List(crashEffectReplayPickups, bin);
        ReadTimeStamps(bin);

        // Streams are built empty (capacity 0 takes the parameterless constructors) and registered
        // before each Read fills them; the read order matches the write order in SaveData.
        CreateVehicleRecorder(0);
        CreateRagdollRecorder(0);
        CreateSteeringRecorder(0);
        vehicleRecorder.Read(bin);
        steeringRecorder.Read(bin);
        ragdollRecorder.Read(bin);
        // Effects and pickup recorders must exist before their read calls fill them.
        CreateFxRecorder();
        ReadFxSystem(bin);
        CreatePickupRecorder();
        ReadPickupSystem(bin);
        
        return true;
    }

    //////////////////////////////////////////////////////////////////////////////////////////////
    //                                                                                          //
    //  End serialization logic                                                                 //
    //                                                                                          //
    //////////////////////////////////////////////////////////////////////////////////////////////

    public int GetNextTrafficSeed() {
        // Example: seeds [7, 9] give 7, then 9, then -1 on every later call until Reset rewinds
        // the cursor.
        if (trafficSeeds.Count > trafficSeedCurrent) {
            return trafficSeeds[trafficSeedCurrent++];
        }
        else {
            return -1;
        }
    }

    public void AddTrafficSeed(int i) {
        trafficSeeds.Add(i);
        // Moves the cursor along with the list so it keeps equal to the count while recording.
        trafficSeedCurrent++;
    }

    /// <summary>
    /// Get next CrashEffectPickup, or -1 if list is empty.
    /// CrashEffectPickup needs specific reset logic though, do not follow the pattern
    /// for Random Pickups!
    /// </summary>
    public int GetNextCrashEffectPickup() {
        // Returns the stored entries in order, then -1 once the cursor passes the end of the list.
        if (crashEffectReplayPickups.Count > crashEffectReplayPickupsCurrent) {
            return crashEffectReplayPickups[crashEffectReplayPickupsCurrent++];
        }
        else {
            return -1;
        }
    }

    public void AddCrashEffectPickup(int i) {
        crashEffectReplayPickups.Add(i);
        // Keeps the cursor equal to the count, as AddTrafficSeed does.
        crashEffectReplayPickupsCurrent++;
    }

    /// <summary>
    /// hook up player vehicle to Recording logic as well
    /// </summary>
    public void SetupPlayerVehicle(bool isRecording, bool isPlaying = false) {
        // Reset first so cursors and the ghost reference start clean; when playing, the body is
        // made kinematic so physics does not move it and the streams set its pose.
        Reset();
        Vehicle vehicle = GameManager.instance.playerVehicle;
        vehicle.rBody.isKinematic = !isRecording;
        if (isRecording) {
            frameCount = 0;
            crashTimestamp = 0;
            vehicleID = GameData.GetVehicle();
            driverID = GameData.GetDriver();
            costumeID = GameData.GetCostume(driverID);
            // When isPlaying is true the existing world info is kept, so the new recording uses
            // the same world as the replay being played.
            if (!isPlaying) {
                worldBuilderInfo.seed = WorldBuilder.rngSeed;
                worldBuilderInfo.rulesHash = WorldBuilder.GetRules().hash;
                worldBuilderInfo.propRulesHash = WorldBuilder.GetPropRules().hash;
            }
            themeID = ThemeInfo.currentIndex;
            bBigHead = vehicle.myDriver.bBigHead;
            crashEffectReplayPickups.Clear();
            crashEffectReplayPickupsCurrent = 0;

            //Tell this recorder to start recording
            state = State.RECORDING;
            //recorders
            CreateVehicleRecorder(6000);
            CreateRagdollRecorder(1200);
            CreateSteeringRecorder(6000);
            CreateFxRecorder();
            CreatePickupRecorder();
        }
        else {
            // Applies big-head mode to the player's driver when the replay was recorded with it.
            if (bBigHead) {
                vehicle.myDriver.BigHeadMode(false);
            }
            //Tell this recorder to start playback
            state = State.PLAYBACK;
        }

        vehicle.bGhost = !isRecording;
        vehicle.myDriver.bGhost = !isRecording;
        // Needs the recorders to exist, either from the recording branch above or from an earlier
        // LoadData.
        SetRecorderTargets(vehicle);
    }

    /// <summary>
    /// setup a vehicle as a ghost
    /// </summary>
    public void SetupGhostVehicle() {
        // Spawns the ghost from the prefab for the stored vehicleID and places it kinematically at
        // the start position.
        GameObject vehicleResource = Resources.Load<GameObject>(VehicleInfoSet.instance.data[vehicleID].GetPrefabGhostPath()); //load ghost prefab
        GameObject vehicleObject = GameManager.instance.CreateGhost(vehicleResource); //instantiate and spawn ghost
        ghostVehicle = vehicleObject.GetComponent<Vehicle>(); //get vehicle component
        ghostVehicle.SetDriverIndex(driverID); //set driver type

        if (ghostVehicle.isBike) {
            ghostVehicle.vehicleInfo = VehicleInfoSet.instance.data[vehicleID];
        }
        ghostVehicle.transform.position = GameManager.instance.startPos;
        ghostVehicle.MoveVehicle(GameManager.instance.startPos, Quaternion.identity);
        ghostVehicle.rBody.isKinematic = true;

        // The body collision stays off during playback; the vehicle stream's OnFinishedPlayback
        // turns it back on.
        GameObject ghostVehicleCollider = ghostVehicle.transform.Find("Body/Collision").gameObject;
        ghostVehicleCollider.SetActive(false);
        WheelCollider[] ghostWheels = ghostVehicle.GetComponentsInChildren<WheelCollider>();
        Collider[] playerColliders = GameManager.instance.playerVehicle.GetComponentsInChildren<Collider>();
        for (int i = 0; i < ghostWheels.Length; i++) {
            // Every ghost wheel is set to ignore every player collider, so the ghost can trigger
            // goals without pushing the player.
            ghostWheels[i].enabled = true; //wheel collider must be used for ghosts for goal trigger tracking
            for (int j = 0; j < playerColliders.Length; j++) {
                Physics.IgnoreCollision(ghostWheels[i], playerColliders[j]); //make sure ghost wheels don't ever bump the player
            }
        }

        GameObject ghostShield = ghostVehicle.transform.Find("Body/FX/ShieldFX").gameObject;
        ghostShield.SetActive(false);

        ghostVehicle.bGhost = true;
        ghostVehicle.myDriver.bGhost = true;
        ghostVehicle.myDriver.ApplyCostume();
        if (bBigHead) {
            ghostVehicle.myDriver.BigHeadMode(false);
        }
        // Ragdoll colliders are disabled so the ghost driver's limbs cannot hit anything.
        Collider[] ghostRagdollColliders = ghostVehicle.myDriver.pelvis.GetComponentsInChildren<Collider>();
        for (int i = 0; i < ghostRagdollColliders.Length; i++) {
            ghostRagdollColliders[i].enabled = false;
        }

        //Tell this recorder to start playback
        state = State.PLAYBACK;
        SetRecorderTargets(ghostVehicle);
    }

    public string GetVehicleName() {
        return VehicleInfoSet.instance.data[vehicleID].getVehicleName();
    }

    public string GetThemeName() {
        return themeID == -1 ? "Random" : Translation.Get(ThemeInfoSet.instance.data[themeID].themeUIname);
    }

    public string GetCostumeName() {
        return CostumeInfoSet.instance.data[costumeID].label;
    }

    public bool UsingDefaultName() {
        // CompareTo returns 0 only when the name equals DefaultGhostName.
        return name.CompareTo(DefaultGhostName) == 0;
    }

    public void ChallengeNext() {
        BrakesReplayManager.ChallengeThisReplayNext(this);
    }

    public void ViewNext() {
        BrakesReplayManager.ViewThisReplayNext(this);
    }

    //  Control Recording Logic

    public void ActivateRagdollRecorder() {
        ragdollRecorder.StartRecording();
    }

    public void DeactivateRagdollRecorder() {
        ragdollRecorder.EndRecording();
    }

    public void ActivateVehicleRecorder() {
        vehicleRecorder.StartRecording();
        steeringRecorder.StartRecording();
    }

    public void DeactivateVehicleRecorder() {
        vehicleRecorder.EndRecording();
        steeringRecorder.EndRecording();
    }

    private void CreateSteeringRecorder(int numFrames = 0) {
        // The four callbacks apply an interpolated value, sample the current one, read and write
        // frames.
        steeringRecorder =
            new GenericRecordingStream<float, Vehicle>(
                numFrames,
                (d1, d2, interpolation, f) => {
                    // Blends two stored samples; example: 0.2 and 0.6 at interpolation 0.25 give
                    // 0.3.
                    steeringRecorder.target.inputvalue = Mathf.Lerp(d1, d2, interpolation);
                },
                () => {
                    return steeringRecorder.target.inputvalue;
                },
                (bin) => {
                    // Reads exactly frameCount fixed-point values, so frameCount must be loaded
                    // before this runs.
                    for (int i = 0; i < frameCount; i++) {
                        GenericRecordingStream<float, Vehicle>.GenericRecordingFrame f =
                            new GenericRecordingStream<float, Vehicle>.GenericRecordingFrame();
                        f.data = ReplayFunctions.ReadFixedPoint(bin);
                        steeringRecorder.frames.Add(f);
                    }
                },
                (bin) => {
                    // Writes one fixed-point value per stored frame, in stored order.
                    for (int i = 0; i < steeringRecorder.frames.Count; i++) {
                        GenericRecordingStream<float, Vehicle>.GenericRecordingFrame f =
                            steeringRecorder.frames[i] as GenericRecordingStream<float, Vehicle>.GenericRecordingFrame;
                        ReplayFunctions.WriteFixedPoint(f.data, bin);
                    }
                });
        AddRecorder(steeringRecorder);
    }

    private void CreateRagdollRecorder(int numFrames = 0) {
        ragdollRecorder = numFrames == 0 ? new RagdollRecordingStream() : new RagdollRecordingStream(numFrames);
        ragdollRecorder.OnStartedPlayback = () => {
            // Crashing the target when ragdoll playback starts keeps the vehicle in step with the
            // replayed ragdoll.
            target.Crash(Vector3.zero, Quaternion.identity, true, false); //crash at any point the ragdoll activates so everything syncs up
        };
        AddRecorder(ragdollRecorder);
    }

    private void CreateVehicleRecorder(int numFrames = 0) {
        vehicleRecorder = numFrames == 0 ? new RigidBodyRecordingStream() : new RigidBodyRecordingStream(numFrames);
        // When the vehicle stream ends, a ghost gets its body collision back while still ignoring
        // every player collider; the player's own replay shows dizzy stars instead.
        vehicleRecorder.OnFinishedPlayback = () => {
            if (bGhost) {
                GameObject ghostVehicleCollider = ghostVehicle.transform.Find("Body/Collision").gameObject;
                ghostVehicleCollider.SetActive(true);
                Collider[] ghostColliders = ghostVehicleCollider.GetComponentsInChildren<Collider>();
                Collider[] playerColliders = GameManager.instance.playerVehicle.GetComponentsInChildren<Collider>();
                for (int i = 0; i < ghostColliders.Length; i++) {
                    ghostColliders[i].enabled = true;

                    for (int j = 0; j < playerColliders.Length; j++) {
                        Physics.IgnoreCollision(ghostColliders[i], playerColliders[j]);
                    }
                }
            }
            else {
                target.myDriver.CreateDizzyStars();
            }
        };
        AddRecorder(vehicleRecorder);
    }

    //Sets the vehicle we are recording/playing to
    private void SetRecorderTargets(Vehicle target) {
        // Stored for the stream callbacks, which act on target rather than the player vehicle.
        this.target = target;
        //Handles vehicle recording
        vehicleRecorder.SetTargets(target.rBody);

        //Handles ragdoll recording
        ragdollRecorder.SetTargets(target.myDriver.pelvis, target.myDriver.limbs);
        steeringRecorder.SetTargets(target);
    }

    //FX stream
    private void CreateFxRecorder() {
        AddFxRecordingSystem((type, position, rotation) => {
            // Recorded effects are stored as ints by BrakesReplayManager.SpawnFx and cast back to
            // FXType here.
            FXManager.instance.CreateFX((FXManager.FXType)type, position, rotation);
        });
    }

    //PickupManager stream
    private void CreatePickupRecorder() {
        AddPickupRecordingSystem((pickupIndex, duration) => {
            // Replayed pickups are reapplied with their recorded index and duration.
            PickupManager.ApplyPickup(pickupIndex, duration);
        });
    }
}
