/*
 * Records which pickups appear and when they are claimed, then replays both in order. Each of the
 * two lists has a cursor: GetNextPickup consumes pickupsOnField, and each entry in pickupsClaimed
 * is applied through applyClaimedPickup once playback time passes its timestamp. Adding items
 * while recording also advances the cursors, so recorded items are not replayed until Reset
 * rewinds them.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class PickupRecordingSystem
{
    private Action<int, float> applyClaimedPickup;
    public List<PickupRecordingSystem.PickupItem> pickupsClaimed = new List<PickupRecordingSystem.PickupItem>(20);
    /// <summary>
    /// Pickup ids in spawn order.
    /// </summary>
    private List<int> pickupsOnField = new List<int>(20);
    private int pickupOnFieldCurrent;
    private int pickupClaimedCurrent;
    private const int VERSION = 1;

    public PickupRecordingSystem(Action<int, float> applyClaimedPickup)
    {
        this.applyClaimedPickup = applyClaimedPickup;
    }

    public void Update(float timestamp)
    {
        this.UpdateClaimedPickups(timestamp);
    }

    public void Reset()
    {
        this.pickupOnFieldCurrent = 0;
        this.pickupClaimedCurrent = 0;
    }

    public void Write(BinaryWriter bin)
    {
        // Layout: version, on-field ids, claim count, encoded timestamps, and then an index byte
        // and a float duration for each claim.
        bin.Write((ushort)VERSION);
        ReplayFunctions.WriteUInt8List(this.pickupsOnField, bin);
        bin.Write((ushort)this.pickupsClaimed.Count);
        if (this.pickupsClaimed.Count == 0)
            return;
        float[] timestamps = Array.ConvertAll<PickupRecordingSystem.PickupItem, float>(this.pickupsClaimed.ToArray(), item => item.timestamp);
        ReplayFunctions.EncodeTimestamps(bin, timestamps);
        for (int index = 0; index < this.pickupsClaimed.Count; ++index)
        {
            PickupRecordingSystem.PickupItem pickupItem = this.pickupsClaimed[index];
            // Convert.ToByte throws OverflowException above 255, so pickup indexes must fit in a
            // byte; a negative index wraps to a large ushort first and also throws.
            bin.Write(Convert.ToByte((ushort)pickupItem.pickupIndex));
            bin.Write(pickupItem.duration);
        }
    }

    public void Read(BinaryReader bin)
    {
        // The version is read but not checked.
        bin.ReadUInt16();
        ReplayFunctions.ReadUInt8List(this.pickupsOnField, bin);
        int length = bin.ReadUInt16();
        // With no claims, the existing pickupsClaimed list is kept; otherwise it is replaced by a
        // new one.
        if (length <= 0)
            return;
        float[] timestamps = ReplayFunctions.DecodeTimestamps(bin, length);
        this.pickupsClaimed = new List<PickupRecordingSystem.PickupItem>(length);
        for (int index = 0; index < length; ++index)
        {
            PickupRecordingSystem.PickupItem pickupItem = new PickupRecordingSystem.PickupItem();
            pickupItem.pickupIndex = Convert.ToUInt16(bin.ReadByte());
            pickupItem.timestamp = timestamps[index];
            pickupItem.duration = bin.ReadSingle();
            this.pickupsClaimed.Add(pickupItem);
        }
    }

    /// <summary>
    /// Returns -1 once every stored id has been handed out.
    /// </summary>
    public int GetNextPickup()
    {
        if (this.pickupsOnField.Count <= this.pickupOnFieldCurrent)
            return -1;
        return this.pickupsOnField[this.pickupOnFieldCurrent++];
    }

    public void AddPickup(int i)
    {
        this.pickupsOnField.Add(i);
        ++this.pickupOnFieldCurrent;
    }

    public void AddClaimedPickup(float timestamp, int pickupid, float duration)
    {
        PickupRecordingSystem.PickupItem pickupItem = new PickupRecordingSystem.PickupItem();
        pickupItem.duration = duration;
        pickupItem.pickupIndex = pickupid;
        pickupItem.timestamp = timestamp;
        this.pickupsClaimed.Add(pickupItem);
        ++this.pickupClaimedCurrent;
    }

    /// <summary>
    /// Applies claims with timestamps strictly earlier than timestamp, each once and in list order;
    /// with claims at 1.0 and 2.5, a call at 2.0 applies the first and a later call at 3.0 applies
    /// the second.
    /// </summary>
    public void UpdateClaimedPickups(float timestamp)
    {
        while (this.pickupClaimedCurrent < this.pickupsClaimed.Count && this.pickupsClaimed[this.pickupClaimedCurrent].timestamp < timestamp)
        {
            PickupRecordingSystem.PickupItem pickupItem = this.pickupsClaimed[this.pickupClaimedCurrent];
            this.applyClaimedPickup(pickupItem.pickupIndex, pickupItem.duration);
            ++this.pickupClaimedCurrent;
        }
    }

    public class PickupItem
    {
        public float timestamp;
        public int pickupIndex;
        public float duration;
    }
}
