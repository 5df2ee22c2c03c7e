using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Records one-shot effects with their timestamps and spawns them again in order during playback.
/// </summary>
public class FxRecordingSystem
{
    public List<FxRecordingSystem.FxItem> items = new List<FxRecordingSystem.FxItem>(20);
    private int current;
    private Action<int, Vector3, Quaternion> spawnFx;
    private Action<int, Vector3, Quaternion, Vector3> spawnFxWithVelocity;
    private const int VERSION = 1;

    public FxRecordingSystem(Action<int, Vector3, Quaternion> spawnFx)
    {
        this.spawnFx = spawnFx;
    }

    public FxRecordingSystem(Action<int, Vector3, Quaternion, Vector3> spawnFx)
    {
        this.spawnFxWithVelocity = spawnFx;
    }

    public void Update(float timestamp)
    {
        // Items must be in ascending timestamp order. current is a cursor, so each item spawns
        // once, and an item at exactly the given timestamp waits until the next tick.
        while (this.current < this.items.Count && this.items[this.current].timestamp < timestamp)
        {
            FxRecordingSystem.FxItem fxItem = this.items[this.current];
            // Each constructor sets only one of the two callbacks.
            if (this.spawnFx != null)
                this.spawnFx(fxItem.type, fxItem.position, fxItem.rotation);
            if (this.spawnFxWithVelocity != null)
                this.spawnFxWithVelocity(fxItem.type, fxItem.position, fxItem.rotation, fxItem.velocity);
            ++this.current;
        }
    }

    public void Reset()
    {
        // Only the cursor is rewound, so the recorded items can be played again.
        this.current = 0;
    }

    public void Write(BinaryWriter bin)
    {
        // The version is written as a short, and Read consumes it as a UInt16 and ignores it.
        bin.Write((short)VERSION);
        bin.Write((ushort)this.items.Count);
        // An empty list writes only the version and the count. Read returns on a zero count and
        // keeps whatever items it already had.
        if (this.items.Count == 0)
            return;
        float[] timestamps = Array.ConvertAll<FxRecordingSystem.FxItem, float>(this.items.ToArray(), item => item.timestamp);
        ReplayFunctions.EncodeTimestamps(bin, timestamps);
        for (int index = 0; index < this.items.Count; ++index)
        {
            FxRecordingSystem.FxItem fxItem = this.items[index];
            // The type is stored in one byte. Values above 255, including negatives after the
            // ushort cast, make Convert.ToByte throw.
            bin.Write(Convert.ToByte((ushort)fxItem.type));
            ReplayFunctions.WriteVector3(fxItem.position, bin, false);
            ReplayFunctions.WriteQuaternion(fxItem.rotation, bin, true, true);
            // A flag byte comes before the velocity, so a zero velocity costs one byte.
            bin.Write(fxItem.velocity != Vector3.zero);
            if (fxItem.velocity != Vector3.zero)
                ReplayFunctions.WriteVector3(fxItem.velocity, bin, true);
        }
    }

    public void Read(BinaryReader bin)
    {
        bin.ReadUInt16();
        int length = bin.ReadUInt16();
        if (length <= 0)
            return;
        float[] timestamps = ReplayFunctions.DecodeTimestamps(bin, length);
        this.items = new List<FxRecordingSystem.FxItem>(length);
        for (int index = 0; index < length; ++index)
        {
            FxRecordingSystem.FxItem fxItem = new FxRecordingSystem.FxItem();
            fxItem.type = Convert.ToUInt16(bin.ReadByte());
            fxItem.timestamp = timestamps[index];
            fxItem.position = ReplayFunctions.ReadVector3(bin, false);
            fxItem.rotation = ReplayFunctions.ReadQuaternion(bin, true, true);
            if (bin.ReadBoolean())
                fxItem.velocity = ReplayFunctions.ReadVector3(bin, true);
            this.items.Add(fxItem);
        }
    }

    public void AddFxItem(int type, float timestamp, Vector3 position, Quaternion rotation)
    {
        FxRecordingSystem.FxItem fxItem = new FxRecordingSystem.FxItem();
        fxItem.type = type;
        fxItem.timestamp = timestamp;
        fxItem.position = position;
        fxItem.rotation = rotation;
        this.items.Add(fxItem);
        // While recording, the cursor tracks the count so that Update never respawns effects that
        // were just recorded.
        ++this.current;
    }

    public void AddFxItem(int type, float timestamp, Vector3 position, Quaternion rotation, Vector3 velocity)
    {
        FxRecordingSystem.FxItem fxItem = new FxRecordingSystem.FxItem();
        fxItem.type = type;
        fxItem.timestamp = timestamp;
        fxItem.position = position;
        fxItem.rotation = rotation;
        fxItem.velocity = velocity;
        this.items.Add(fxItem);
        ++this.current;
    }

    public class FxItem
    {
        public float timestamp;
        public int type;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity = Vector3.zero;
    }
}
