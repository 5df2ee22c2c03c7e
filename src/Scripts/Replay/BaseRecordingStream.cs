/*
 * Holds one recorded track of a replay and plays it back on the frame clock of a shared BaseReplay
 * controller. While recording, each RecordFrame call extends the current run of controller frames,
 * and EndRecording stores that run as a start/stop pair in startStopFrames, so one stream can hold
 * several separate runs. On playback, PlayFrame finds the run or gap that holds the controller's
 * current frame, maps that frame to its entry in frames, and passes two neighbouring frames and a
 * blend fraction to the overridable Interpolate. Serialization writes the run table and cuts local
 * timestamps from the controller's list, so the controller must be attached and its timestamps
 * loaded first.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BaseRecordingStream
{
    /// <summary>
    /// Recorded frames of every run, stored back to back in run order; subclasses fill it.
    /// </summary>
    public List<BaseRecordingStream.Frame> frames;
    protected BaseReplay controller;
    /// <summary>
    /// Flat list of half-open [start, stop) controller frame ranges, with starts at even indexes
    /// and stops at odd indexes; [0,5,10,15] means frames 0-4 and 10-14 were recorded.
    /// </summary>
    protected List<int> startStopFrames = new List<int>();
    /// <summary>
    /// Bounds of the run being recorded or played, where -1 means none; while recording they stay
    /// pending until pushed into startStopFrames.
    /// </summary>
    private int firstTimeStampIdx = -1;
    private int lastTimeStampIdx = -1;
    public bool bReturnPhysics = true;
    public bool bIgnoreResults;
    /// <summary>
    /// Remembers the last phase so that the start and finish callbacks fire only when the phase
    /// changes, not on every frame.
    /// </summary>
    private BaseRecordingStream.FrameInterpolationState lastFrameInterpolationState;
    public bool bFirstFrameSet;
    public bool bLastFrameSet;
    public System.Action OnStartedPlayback;
    public System.Action OnFinishedPlayback;
    public System.Action OnStarted;
    public System.Action OnFinished;
    private bool _bRecordingActive;

    public BaseRecordingStream()
    {
    }

    public void SetRecordingController(BaseReplay controller)
    {
        this.controller = controller;
    }

    /// <summary>
    /// The controller increments frameCount before it calls recorders, so frameCount - 1 is the
    /// frame just recorded and frameCount is one past it; recording during controller frames 0, 1
    /// and 2 gives first 0 and last 3, a run of three frames.
    /// </summary>
    public virtual void RecordFrame()
    {
        if (this.firstTimeStampIdx == -1)
            this.firstTimeStampIdx = this.controller.frameCount - 1;
        this.lastTimeStampIdx = this.controller.frameCount;
    }

    /// <summary>
    /// Acts only if a run was recorded; clearing both bounds lets the next RecordFrame open a new
    /// run.
    /// </summary>
    private void PushAnyPendingFrameIndexes()
    {
        if (this.firstTimeStampIdx == -1 || this.lastTimeStampIdx == -1)
            return;
        this.startStopFrames.Add(this.firstTimeStampIdx);
        this.startStopFrames.Add(this.lastTimeStampIdx);
        this.firstTimeStampIdx = -1;
        this.lastTimeStampIdx = -1;
    }

    public void PlayFrame()
    {
        int currentFrameIter = this.controller.GetCurrentFrameIter();
        int skippedFrames = 0;
        // Walks consecutive pairs of the table: even-index pairs are recorded runs and odd-index
        // pairs are the gaps between them. skippedFrames adds up the lengths of the runs passed
        // over, which gives where the current run starts inside frames. With [0,5,10,15] and frame
        // 12, the first run adds 5 and frame 12 lands in [10,15).
        for (int index = 0; index < this.startStopFrames.Count - 1; ++index)
        {
            if (currentFrameIter >= this.startStopFrames[index] && currentFrameIter < this.startStopFrames[index + 1])
            {
                if (index % 2 == 0)
                {
                    this.firstTimeStampIdx = this.startStopFrames[index];
                    this.lastTimeStampIdx = this.startStopFrames[index + 1];
                    break;
                }
                // Nothing plays inside a gap, so both bounds are cleared and the early return
                // below is taken.
                this.firstTimeStampIdx = -1;
                this.lastTimeStampIdx = -1;
                break;
            }
            if (index % 2 == 0)
                skippedFrames += this.startStopFrames[index + 1] - this.startStopFrames[index];
        }
        if (this.startStopFrames.Count > 0)
        {
            // bLastFrameSet turns true one frame before the final stop, because there is no later
            // frame to blend toward; with an empty table both flags are true, so the controller
            // does not wait on this stream.
            this.bFirstFrameSet = currentFrameIter >= this.startStopFrames[0];
            this.bLastFrameSet = currentFrameIter >= this.startStopFrames[this.startStopFrames.Count - 1] - 1;
        }
        else
        {
            this.bFirstFrameSet = true;
            this.bLastFrameSet = true;
        }
        if (this.firstTimeStampIdx == -1 || this.lastTimeStampIdx == -1)
            return;
        if (currentFrameIter - this.firstTimeStampIdx < 0)
        {
            this.lastFrameInterpolationState = BaseRecordingStream.FrameInterpolationState.BEFORE_PLAYBACK;
        }
        else
        {
            // The last frame of a run ends that run: OnFinished fires at the end of every run,
            // while FinishedPlayback waits for the final run.
            if (currentFrameIter >= this.lastTimeStampIdx - 1)
            {
                if (this.lastFrameInterpolationState != BaseRecordingStream.FrameInterpolationState.AFTER_PLAYBACK)
                {
                    if (this.OnFinished != null)
                        this.OnFinished();
                    if (this.bLastFrameSet)
                        this.FinishedPlayback();
                    this.lastFrameInterpolationState = BaseRecordingStream.FrameInterpolationState.AFTER_PLAYBACK;
                }
            }
            else
            {
                // bFirstFrameSet already holds whenever this branch is reached, so StartedPlayback
                // runs on every entry into a run, together with OnStarted.
                if (this.lastFrameInterpolationState != BaseRecordingStream.FrameInterpolationState.DURING_PLAYBACK)
                {
                    if (this.OnStarted != null)
                        this.OnStarted();
                    if (this.bFirstFrameSet)
                        this.StartedPlayback();
                    this.lastFrameInterpolationState = BaseRecordingStream.FrameInterpolationState.DURING_PLAYBACK;
                }
                // Fraction of the way from this frame's timestamp to the next one; timestamps 1.0
                // and 1.1 with elapsed 1.05 give 0.5, and equal timestamps return early to avoid
                // dividing by zero.
                float elapsed = Time.time - this.controller.timestampAtStart;
                float[] timestamps = this.controller.frameTimestamps.ToArray();
                float frameTime = timestamps[currentFrameIter + 1] - timestamps[currentFrameIter];
                if (frameTime <= float.Epsilon)
                    return;
                float interpolation = (elapsed - timestamps[currentFrameIter]) / frameTime;
                // Maps the controller frame into this stream's list; in the example above, 12 - 10
                // + 5 = 7.
                BaseRecordingStream.Frame fr1_ = this.frames[currentFrameIter - this.firstTimeStampIdx + skippedFrames];
                BaseRecordingStream.Frame fr2_ = this.frames[currentFrameIter - this.firstTimeStampIdx + skippedFrames + 1];
                // The phase callbacks above still run, but frame values are not applied.
                if (this.bIgnoreResults)
                    return;
                this.Interpolate(fr1_, fr2_, interpolation, frameTime);
            }
        }
    }

    public virtual void StartedPlayback()
    {
        if (this.OnStartedPlayback == null)
            return;
        this.OnStartedPlayback();
    }

    public virtual void Interpolate(BaseRecordingStream.Frame fr1_, BaseRecordingStream.Frame fr2_, float interpolation, float frametime)
    {
    }

    public virtual void FinishedPlayback()
    {
        if (this.OnFinishedPlayback == null)
            return;
        this.OnFinishedPlayback();
    }

    public virtual void ReturnPhysics()
    {
    }

    public virtual void Read(BinaryReader bin)
    {
    }

    public virtual void Write(BinaryWriter bin)
    {
    }

    /// <summary>
    /// Joins the controller timestamps of every run: [0,5,10,15] yields entries 0-4 and then 10-14,
    /// ten values, one for each stored frame.
    /// </summary>
    private float[] GetLocalTimestamps()
    {
        int capacity = 0;
        for (int index = 0; index < this.startStopFrames.Count; index += 2)
            capacity += this.startStopFrames[index + 1] - this.startStopFrames[index];
        List<float> floatList = new List<float>(capacity);
        for (int index = 0; index < this.startStopFrames.Count; index += 2)
            floatList.AddRange(this.controller.frameTimestamps.GetRange(this.startStopFrames[index], this.startStopFrames[index + 1] - this.startStopFrames[index]));
        return floatList.ToArray();
    }

    /// <summary>
    /// The run table must be read before local timestamps can be cut from it, and the controller's
    /// frameTimestamps must already be loaded.
    /// </summary>
    protected void ReadTimeStamps(BinaryReader bin, out int frameCount, out float[] timestamps)
    {
        ReplayFunctions.ReadUInt16List(this.startStopFrames, bin);
        timestamps = this.GetLocalTimestamps();
        frameCount = timestamps.Length;
    }

    protected void WriteTimeStamps(BinaryWriter bin, out int frameCount, out float[] timestamps)
    {
        ReplayFunctions.WriteUInt16List(this.startStopFrames, bin);
        timestamps = this.GetLocalTimestamps();
        frameCount = timestamps.Length;
    }

    /// <summary>
    /// Leaves the pending bounds as they are; a StartRecording/EndRecording pair adds a run only if
    /// at least one frame was recorded between the two calls.
    /// </summary>
    public void StartRecording()
    {
        this._bRecordingActive = true;
    }

    public void EndRecording()
    {
        this.PushAnyPendingFrameIndexes();
        this._bRecordingActive = false;
    }

    public bool bRecordingActive
    {
        get
        {
            return this._bRecordingActive;
        }
        private set
        {
            this._bRecordingActive = value;
        }
    }

    public class Frame
    {
        public Frame()
        {
        }
    }

    public enum FrameInterpolationState
    {
        BEFORE_PLAYBACK,
        DURING_PLAYBACK,
        AFTER_PLAYBACK,
    }
}
