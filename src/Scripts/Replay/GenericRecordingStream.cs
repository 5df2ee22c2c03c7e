/*
 * Adapts BaseRecordingStream to any value type through callbacks. onGetFrameValue samples a T on
 * each recorded frame, and during playback onPlayFrameValue receives two neighbouring samples
 * together with the blend fraction and the frame duration. Serialization writes the shared run
 * table and then hands over to onRead or onWrite for the values.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class GenericRecordingStream<T, X> : BaseRecordingStream
{
    private Action<T, T, float, float> onPlayFrameValue;
    private Func<T> onGetFrameValue;
    private Action<BinaryReader> onRead;
    private Action<BinaryWriter> onWrite;
    public X target;

    public GenericRecordingStream(int framesToAllocate, Action<T, T, float, float> onPlayFrameValue, Func<T> onGetFrameValue, Action<BinaryReader> onRead, Action<BinaryWriter> onWrite)
    {
        // Only reserves capacity; the list starts empty.
        this.frames = new List<BaseRecordingStream.Frame>(framesToAllocate);
        this.onPlayFrameValue = onPlayFrameValue;
        this.onGetFrameValue = onGetFrameValue;
        this.onRead = onRead;
        this.onWrite = onWrite;
    }

    public void SetTargets(X target)
    {
        this.target = target;
    }

    public override void RecordFrame()
    {
        // The base call runs first, so the run bounds include this frame.
        base.RecordFrame();
        GenericRecordingStream<T, X>.GenericRecordingFrame recordingFrame = new GenericRecordingStream<T, X>.GenericRecordingFrame();
        recordingFrame.data = this.onGetFrameValue();
        this.frames.Add(recordingFrame);
    }

    public override void Interpolate(BaseRecordingStream.Frame fr1_, BaseRecordingStream.Frame fr2_, float interpolation, float frametime)
    {
        GenericRecordingStream<T, X>.GenericRecordingFrame recordingFrame1 = fr1_ as GenericRecordingStream<T, X>.GenericRecordingFrame;
        GenericRecordingStream<T, X>.GenericRecordingFrame recordingFrame2 = fr2_ as GenericRecordingStream<T, X>.GenericRecordingFrame;
        this.onPlayFrameValue(recordingFrame1.data, recordingFrame2.data, interpolation, frametime);
    }

    public override void Read(BinaryReader bin)
    {
        // Frame count and timestamps are discarded, and this method adds nothing to frames, so any
        // loaded values come only from onRead.
        this.ReadTimeStamps(bin, out _, out _);
        this.onRead(bin);
    }

    public override void Write(BinaryWriter bin)
    {
        this.WriteTimeStamps(bin, out _, out _);
        this.onWrite(bin);
    }

    public class GenericRecordingFrame : BaseRecordingStream.Frame
    {
        public T data;

        public GenericRecordingFrame()
        {
        }
    }
}
