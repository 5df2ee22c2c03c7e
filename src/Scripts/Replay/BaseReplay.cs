/*
 * Drives recording and playback for a set of recording streams on a fixed clock of ten frames per
 * second, measured from timestampAtStart. During recording, Update counts down to the next frame,
 * appends the elapsed time to frameTimestamps and asks each active stream to record. During
 * playback, it advances frameIter toward the elapsed time, lets every stream interpolate, and
 * fires onAfterPlaybackComplete once all streams report their last frame. Optional effect and
 * pickup systems run on the same clock. Saving writes header, compressed data and footer through
 * subclass overrides and appends an HMAC-SHA256, which loading recomputes and compares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public class BaseReplay
{
    /// <summary>
    /// Elapsed seconds at each recorded frame; every stream shares this list and slices it by its
    /// own run table.
    /// </summary>
    public List<float> frameTimestamps = new List<float>(1200);
    private List<BaseRecordingStream> recorderObjects = new List<BaseRecordingStream>(0);
    protected BaseReplay.State state = BaseReplay.State.NONE;
    public bool WasDownloaded = false;
    /// <summary>
    /// GetCryptoKey XORs these two 32-byte tables together to form the HMAC key.
    /// </summary>
    private static byte[] keyMask = new byte[32];
    private static byte[] maskedKey = new byte[32];
    protected BaseReplay.Error lastError = BaseReplay.Error.None;
    public const int framesPerSecond = 10;
    public const float frameInterval = 0.1f;
    /// <summary>
    /// Number of recorded frames; RecordFrame increments it before the streams record, and they
    /// depend on that order.
    /// </summary>
    public int frameCount;
    public float timestampAtStart;
    /// <summary>
    /// Countdown to the next recorded frame; Reset sets it to zero, so the first recording Update
    /// records at once.
    /// </summary>
    private float timeTillNextFrame;
    private int frameIter;
    protected bool bActive;
    protected System.Action onBeforePlayFrame;
    protected System.Action onAfterPlayFrame;
    protected System.Action onAfterPlaybackComplete;
    private bool bHasPlayedLastFrame;
    protected System.Action onBeforeRecordFrame;
    protected System.Action onAfterRecordFrame;
    private FxRecordingSystem fx;
    private PickupRecordingSystem pickups;

    public BaseReplay()
    {
    }

    /// <summary>
    /// Either overload replaces any existing fx system; the fx methods below assume one has been
    /// added.
    /// </summary>
    public void AddFxRecordingSystem(Action<int, Vector3, Quaternion> spawnFx)
    {
        this.fx = new FxRecordingSystem(spawnFx);
    }

    public void AddFxRecordingSystem(Action<int, Vector3, Quaternion, Vector3> spawnFx)
    {
        this.fx = new FxRecordingSystem(spawnFx);
    }

    public void ReadFxSystem(BinaryReader bin)
    {
        this.fx.Read(bin);
    }

    public void WriteFxSystem(BinaryWriter bin)
    {
        this.fx.Write(bin);
    }

    /// <summary>
    /// Timestamps are seconds since Start, the same clock that frameTimestamps uses.
    /// </summary>
    public void AddFxItem(int type, Vector3 position, Quaternion rotation, Vector3 velocity)
    {
        float elapsed = Time.time - this.timestampAtStart;
        this.fx.AddFxItem(type, elapsed, position, rotation, velocity);
    }

    public void AddFxItem(int type, Vector3 position, Quaternion rotation)
    {
        float elapsed = Time.time - this.timestampAtStart;
        this.fx.AddFxItem(type, elapsed, position, rotation);
    }

    public void AddPickupRecordingSystem(Action<int, float> applyClaimedPickup)
    {
        this.pickups = new PickupRecordingSystem(applyClaimedPickup);
    }

    public void ReadPickupSystem(BinaryReader bin)
    {
        this.pickups.Read(bin);
    }

    public void WritePickupSystem(BinaryWriter bin)
    {
        this.pickups.Write(bin);
    }

    /// <summary>
    /// Calls on pickups need AddPickupRecordingSystem first; until then pickups is null and these
    /// methods throw.
    /// </summary>
    public void AddPickup(int type)
    {
        this.pickups.AddPickup(type);
    }

    public void AddClaimedPickup(int type, float duration)
    {
        float elapsed = Time.time - this.timestampAtStart;
        this.pickups.AddClaimedPickup(elapsed, type, duration);
    }

    public void UpdateClaimedPickups()
    {
        this.pickups.UpdateClaimedPickups(Time.time - this.timestampAtStart);
    }

    public virtual int GetNextPickup()
    {
        return this.pickups.GetNextPickup();
    }

    public bool IsHeaderOnly { get; private set; }

    /// <summary>
    /// Builds a translation key from the enum name, such as onlinereplays.WrongVersion.
    /// </summary>
    public string GetErrorMsg()
    {
        return Translation.Get("onlinereplays." + this.lastError.ToString());
    }

    public BaseReplay.Error GetError()
    {
        return this.lastError;
    }

    /// <summary>
    /// Rewinds the clock, the playback position and the fx and pickup cursors, but keeps
    /// frameTimestamps, frameCount and the attached recorders.
    /// </summary>
    public virtual void Reset()
    {
        this.timestampAtStart = -999.99f;
        this.timeTillNextFrame = 0.0f;
        this.bActive = false;
        this.frameIter = 0;
        if (this.fx != null)
            this.fx.Reset();
        if (this.pickups == null)
            return;
        this.pickups.Reset();
    }

    /// <summary>
    /// A positive value starts part way in: Start(2) at Time.time 10 sets the start to 8, so
    /// elapsed time reads 2 at once.
    /// </summary>
    public void Start(float howManySecondsAheadToStart = 0.0f)
    {
        this.timestampAtStart = Time.time - howManySecondsAheadToStart;
        this.bActive = true;
    }

    public void Stop()
    {
        this.bActive = false;
        this.state = BaseReplay.State.NONE;
    }

    /// <summary>
    /// Appends to frameTimestamps instead of replacing it, and must run before the streams read
    /// their run tables, which slice this list.
    /// </summary>
    protected void ReadTimeStamps(BinaryReader bin)
    {
        this.frameCount = bin.ReadUInt16();
        this.frameTimestamps.AddRange(ReplayFunctions.DecodeTimestamps(bin, this.frameCount));
    }

    protected void WriteTimeStamps(BinaryWriter bin)
    {
        // The count is written as 16 bits, so it can hold at most 65535 frames.
        bin.Write((ushort)this.frameTimestamps.Count);
        ReplayFunctions.EncodeTimestamps(bin, this.frameTimestamps.ToArray());
    }

    /// <summary>
    /// Attaching sets the stream's controller, which its RecordFrame, PlayFrame and timestamp code
    /// all read.
    /// </summary>
    public void AddRecorder(BaseRecordingStream recorder)
    {
        recorder.SetRecordingController(this);
        this.recorderObjects.Add(recorder);
    }

    public int GetCurrentFrameIter()
    {
        return this.frameIter;
    }

    /// <summary>
    /// Finds the last timestamp at or before the elapsed time, but moves frameIter forward by at
    /// most one per call, so after a stall playback steps through frames instead of jumping. With
    /// timestamps [0,0.1,0.2], elapsed 0.25 and frameIter 0, the index is 2, so frameIter becomes
    /// 1, then 2 on the next call. It never moves backward, and before the first timestamp the
    /// index is -1, so nothing changes.
    /// </summary>
    private void CalculateFrameIter()
    {
        float elapsed = Time.time - this.timestampAtStart;
        int index;
        for (index = 0; index < this.frameTimestamps.Count && this.frameTimestamps[index] <= elapsed; ++index)
        {
        }
        --index;
        if (index <= this.frameIter)
            return;
        ++this.frameIter;
    }

    /// <summary>
    /// Does nothing until Start is called; subclasses choose the state, and Stop sets it back to
    /// NONE.
    /// </summary>
    public void Update()
    {
        if (!this.bActive)
            return;
        switch (this.state)
        {
            case BaseReplay.State.PLAYBACK:
                this.PlayFrame();
                break;
            case BaseReplay.State.RECORDING:
                // A frame is recorded once the countdown drops below zero, and RecordFrame refills
                // it to 0.1 s; with 0.04 s updates that is every third Update, about 0.12 s apart.
                this.timeTillNextFrame -= Time.deltaTime;
                if (this.timeTillNextFrame >= 0.0f)
                    break;
                this.RecordFrame();
                break;
        }
    }

    private void PlayFrame()
    {
        this.CalculateFrameIter();
        if (this.onBeforePlayFrame != null)
            this.onBeforePlayFrame();
        // Any stream that has not reached its last frame keeps playback open and rearms the
        // completion callback.
        bool anyStillPlaying = false;
        for (int index = 0; index < this.recorderObjects.Count; ++index)
        {
            BaseRecordingStream recorderObject = this.recorderObjects[index];
            recorderObject.PlayFrame();
            anyStillPlaying |= !recorderObject.bLastFrameSet;
        }
        if (this.fx != null)
            this.fx.Update(Time.time - this.timestampAtStart);
        if (anyStillPlaying)
            this.bHasPlayedLastFrame = false;
        if (this.onAfterPlayFrame != null)
            this.onAfterPlayFrame();
        // bHasPlayedLastFrame makes onAfterPlaybackComplete fire once per completion, and it is
        // set only when that callback exists.
        bool playbackComplete = this.bActive && !anyStillPlaying && !this.bHasPlayedLastFrame;
        if (!playbackComplete || this.onAfterPlaybackComplete == null)
            return;
        this.onAfterPlaybackComplete();
        this.bHasPlayedLastFrame = true;
    }

    /// <summary>
    /// Works only while active; streams outside a StartRecording/EndRecording pair are skipped,
    /// which leaves gaps in their run tables.
    /// </summary>
    public void RecordFrame()
    {
        if (!this.bActive)
            return;
        float elapsed = Time.time - this.timestampAtStart;
        this.frameTimestamps.Add(elapsed);
        ++this.frameCount;
        if (this.onBeforeRecordFrame != null)
            this.onBeforeRecordFrame();
        for (int index = 0; index < this.recorderObjects.Count; ++index)
        {
            if (this.recorderObjects[index].bRecordingActive)
                this.recorderObjects[index].RecordFrame();
        }
        if (this.onAfterRecordFrame != null)
            this.onAfterRecordFrame();
        this.timeTillNextFrame = BaseReplay.frameInterval;
    }

    /// <summary>
    /// Seconds since the latest recorded frame, or 0 before any frame exists.
    /// </summary>
    public float TimeSinceLastFrame()
    {
        if (this.frameCount == 0)
            return 0.0f;
        float elapsed = Time.time - this.timestampAtStart;
        return elapsed - this.frameTimestamps[this.frameCount - 1];
    }

    /// <summary>
    /// Builds a new array on each call, so callers cannot change the stored tables.
    /// </summary>
    internal static byte[] GetCryptoKey()
    {
        byte[] key = new byte[32];
        for (int index = 0; index < 32; ++index)
            key[index] = (byte)(BaseReplay.maskedKey[index] ^ BaseReplay.keyMask[index]);
        return key;
    }

    protected virtual void SaveHeader(Stream output)
    {
    }

    protected virtual void SaveFooter(Stream output)
    {
    }

    protected virtual void SaveData(Stream output)
    {
    }

    /// <summary>
    /// The stream must also be readable and seekable: after the header, compressed data and footer
    /// are written, it rewinds to the start position and hashes everything up to the end, then
    /// appends the 32-byte HMAC. A stream without these abilities throws, and the callers below
    /// catch that.
    /// </summary>
    public void SaveDataToStream(Stream outStream)
    {
        if (!outStream.CanWrite || !outStream.CanRead || !outStream.CanSeek)
            throw new Exception();
        long startPosition = outStream.Position;
        this.SaveHeader(outStream);
        byte[] buffer;
        using (MemoryStream output = new MemoryStream())
        {
            this.SaveData(output);
            // GetBuffer can be longer than the data written, so only Length bytes are compressed.
            buffer = DraranorCompression.Compress(output.GetBuffer(), 0, (int)output.Length);
        }
        outStream.Write(buffer, 0, buffer.Length);
        this.SaveFooter(outStream);
        long endPosition = outStream.Position;
        outStream.Position = startPosition;
        HMACSHA256 hmac = new HMACSHA256(BaseReplay.GetCryptoKey());
        byte[] hash = hmac.ComputeHash(outStream);
        outStream.Position = endPosition;
        outStream.Write(hash, 0, hash.Length);
    }

    /// <summary>
    /// Returns null if saving throws; the exception is logged.
    /// </summary>
    public byte[] SaveDataToMemory()
    {
        byte[] buffer = null;
        try
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                this.SaveDataToStream(outStream);
                buffer = outStream.ToArray();
            }
        }
        catch (Exception ex)
        {
            Analytics.LogException(ex, false);
        }
        return buffer;
    }

    public bool SaveDataToPath(string filePath)
    {
        try
        {
            using (FileStream fileStream = File.Create(filePath))
            {
                this.SaveDataToStream(fileStream);
                fileStream.Close();
            }
        }
        catch (Exception ex)
        {
            Analytics.LogException(ex, false);
            return false;
        }
        return true;
    }

    protected virtual bool LoadHeader(BinaryReader bin, out ushort versionMajor, out ushort versionMinor)
    {
        versionMajor = 0;
        versionMinor = 0;
        return false;
    }

    protected virtual bool LoadFooter(BinaryReader bin, ushort versionMajor, ushort versionMinor)
    {
        return false;
    }

    protected virtual bool LoadData(BinaryReader bin, ushort versionMajor, ushort versionMinor)
    {
        return false;
    }

    public bool LoadDataFromPath(string filePath, bool loadHeaderOnly = false)
    {
        bool loaded = false;
        try
        {
            if (!File.Exists(filePath))
                return false;
            using (FileStream fileStream = File.OpenRead(filePath))
                loaded = this.LoadData(fileStream, loadHeaderOnly);
        }
        catch (Exception ex)
        {
            Analytics.LogException(ex, false);
            return false;
        }
        return loaded;
    }

    public bool LoadDataFromResources(string filePath, bool loadHeaderOnly = false)
    {
        return this.LoadDataFromMemory(Resources.Load<TextAsset>(filePath).bytes, loadHeaderOnly);
    }

    public bool LoadDataFromMemory(byte[] buffer, bool loadHeaderOnly = false)
    {
        bool loaded = false;
        try
        {
            using (MemoryStream input = new MemoryStream(buffer, false))
                loaded = this.LoadData(input, loadHeaderOnly);
        }
        catch (Exception ex)
        {
            Analytics.LogException(ex, false);
            return false;
        }
        return loaded;
    }

    /// <summary>
    /// Any stage that returns false ends the load with false, and a header-only load skips
    /// decompression, the footer and the hash check.
    /// </summary>
    private bool LoadData(Stream input, bool loadHeaderOnly)
    {
        this.lastError = BaseReplay.Error.None;
        BinaryReader bin = new BinaryReader(input);
        ushort versionMajor;
        ushort versionMinor;
        if (!this.LoadHeader(bin, out versionMajor, out versionMinor))
            return false;
        if (loadHeaderOnly)
        {
            this.IsHeaderOnly = true;
            return true;
        }
        this.IsHeaderOnly = false;
        // The compressed data fills everything between the header and the last 36 bytes; those
        // hold the footer and the 32-byte HMAC, so the footer must take exactly 4 bytes.
        int footerSize = 36;
        int length = (int)input.Length - ((int)input.Position + footerSize);
        byte[] compressedData = new byte[length];
        input.Read(compressedData, 0, length);
        MemoryStream memoryStream = DraranorCompression.Decompress(compressedData);
        using (BinaryReader dataReader = new BinaryReader(memoryStream))
        {
            if (!this.LoadData(dataReader, versionMajor, versionMinor))
                return false;
        }
        input.Position = input.Length - footerSize;
        bin = new BinaryReader(input);
        if (!this.LoadFooter(bin, versionMajor, versionMinor))
            return false;
        // The HMAC covers every byte from the start of the stream except the last 32, which
        // matches what SaveDataToStream hashed from position 0; the stored hash is whatever
        // follows the footer.
        long position = input.Position;
        input.Position = 0L;
        HMACSHA256 hmac = new HMACSHA256(BaseReplay.GetCryptoKey());
        byte[] signedData = new byte[input.Length - 32L];
        input.Read(signedData, 0, (int)input.Length - 32);
        byte[] hash = hmac.ComputeHash(signedData);
        input.Position = position;
        byte[] storedHash = new byte[input.Length - input.Position];
        input.Read(storedHash, 0, storedHash.Length);
        // Any byte that differs rejects the file.
        for (int index = 0; index < hash.Length; ++index)
        {
            if (hash[index] != storedHash[index])
                return false;
        }
        input.Close();
        return true;
    }

    public enum Error
    {
        None,
        WrongVersion,
        OlderVersion,
        NewerVersion,
        RulesHashError,
        Unknown,
    }

    protected enum State
    {
        NONE,
        PLAYBACK,
        RECORDING,
    }
}
