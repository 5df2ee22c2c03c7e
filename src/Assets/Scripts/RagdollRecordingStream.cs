/*
 * Records a ragdoll's root rigidbody and its limb rigidbodies frame by frame, plays them back, and
 * saves or loads them in a compact binary form. RecordFrame samples the bodies given to SetTargets
 * into RagdollFrame entries in the inherited frames list. Interpolate blends two frames onto those
 * bodies and makes the limbs kinematic, and FinishedPlayback can hand them back to physics with
 * the last recorded limb velocities. Write and ReadV1 keep the same field order and use
 * ReplayFunctions to quantize the data. SetTargets has to run before recording, playback or Write,
 * because each of them reads target or targetLimbs.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;
using System.Linq;

public class RagdollRecordingStream : BaseRecordingStream
{
    /// <summary>
    /// One sample of the ragdoll. limbs holds one entry per limb rigidbody in the same order as
    /// targetLimbs, and Interpolate and Write rely on that index match.
    /// </summary>
    public class RagdollFrame : Frame
    {
        public Bone[] limbs;
        // we get the root bone's position and velocity seperately because it's stored in the ragdoll's rigidbody
        public Vector3 rootBonePosition;
        public Vector3 rootBoneVelocity;
        public struct Bone
        {
            public Quaternion rotation;
            public Vector3 angularVelocity;
        }
    }

    /// <summary>
    /// Linear velocities of every limb at the last recorded frame, or as loaded by ReadV1.
    /// FinishedPlayback puts them back on the limbs so the ragdoll keeps the recorded speed.
    /// </summary>
    Vector3[] ragdollFinalVelocities;
    Rigidbody target;
    Rigidbody[] targetLimbs;

    public ReplayFunctions.InterpolateMode interpolateMode = ReplayFunctions.InterpolateMode.Parabolic;

    public RagdollRecordingStream() : base() { }
    /// <summary>
    /// Sets only the frame list's starting capacity; the list is still empty.
    /// </summary>
    public RagdollRecordingStream(int framesToAllocate) : base()
    {
        frames = new List<Frame>(framesToAllocate);
    }

    public void SetTargets(Rigidbody target, Rigidbody[] targetLimbs)
    {
        this.target = target;
        this.targetLimbs = targetLimbs;
    }

    public override void RecordFrame()
    {
        base.RecordFrame();

        RagdollFrame fr = new RagdollFrame();
        fr.limbs = new RagdollFrame.Bone[targetLimbs.Length];

        for (int i = 0; i < targetLimbs.Length; i++)
        {
            fr.limbs[i].rotation = targetLimbs[i].rotation;
            fr.limbs[i].angularVelocity = targetLimbs[i].angularVelocity;
        }

        fr.rootBonePosition = target.position;
        fr.rootBoneVelocity = target.velocity;

        frames.Add(fr);

        // Some stuff to make sure it lands at the right speed when replay restarts
        // we want to reapply exactly the final velocities
        ragdollFinalVelocities = Array.ConvertAll(targetLimbs, limb => limb.velocity);
    }
    public override void Interpolate(Frame fr1_, Frame fr2_, float interpolation, float frametime)
    {
        RagdollFrame f1 = fr1_ as RagdollFrame;
        RagdollFrame f2 = fr2_ as RagdollFrame;

        if (interpolateMode == ReplayFunctions.InterpolateMode.Parabolic)
        {
            target.transform.position = ReplayFunctions.ParabolicInterpolate(
                f1.rootBonePosition, f1.rootBoneVelocity,
                f2.rootBonePosition, f2.rootBoneVelocity, interpolation, frametime);
        }
        else if (interpolateMode == ReplayFunctions.InterpolateMode.Spline)
        {
            target.transform.position = ReplayFunctions.Interpolate(
                f1.rootBonePosition, f1.rootBoneVelocity,
                f2.rootBonePosition, f2.rootBoneVelocity, interpolation, frametime);
        }
        else if (interpolateMode == ReplayFunctions.InterpolateMode.Lerp)
        {
            target.transform.position = Vector3.Lerp(f1.rootBonePosition, f2.rootBonePosition, interpolation);
        }

        // Root velocity is blended linearly in every mode. With interpolation 0.25 it is 75% of
        // f1's velocity plus 25% of f2's.
        target.velocity = Vector3.Lerp(f1.rootBoneVelocity, f2.rootBoneVelocity, interpolation);

        for (int i = 0; i < targetLimbs.Length; i++)
        {
            RagdollFrame.Bone limb1 = f1.limbs[i];
            RagdollFrame.Bone limb2 = f2.limbs[i];
            Rigidbody limbRigidbody = targetLimbs[i];

            // The rotation blend is a normalized Quaternion.Lerp. Angular velocity is then
            // cleared, because the limb's pose is set directly through its transform.
            Quaternion interpolRotation = ReplayFunctions.Interpolate(
                limb1.rotation, limb1.angularVelocity,
                limb2.rotation, limb2.angularVelocity,
                interpolation, frametime);
            limbRigidbody.transform.rotation = interpolRotation;
            limbRigidbody.angularVelocity = Vector3.zero;

            // Just disable physics and be done with it
            // (we actually need to do this if we want a stable recording to be played back)
            limbRigidbody.isKinematic = true;
        }
    }
    public override void FinishedPlayback()
    {
        base.FinishedPlayback();

        // bReturnPhysics is inherited. When it is false, the limbs stay kinematic after playback.
        if (bReturnPhysics)
        {
            ReturnPhysics();

            // Velocities are assigned only after ReturnPhysics has cleared isKinematic, because a
            // kinematic body is moved by its transform rather than by its velocity.
            // ragdollFinalVelocities needs one entry per limb, which holds when it came from
            // RecordFrame or from a file saved with the same limb count.
            for (int i = 0; i < targetLimbs.Length; i++) {
                targetLimbs[i].velocity = ragdollFinalVelocities[i];           
            }
        }
    }
    /// <summary>
    /// Undoes Interpolate's kinematic switch on every limb, then enables each Collider that
    /// GetComponentsInChildren finds under the root.
    /// </summary>
    public override void ReturnPhysics()
    {
        for (int i = 0; i < targetLimbs.Length; i++) {
            targetLimbs[i].isKinematic = false;
        }

        Collider[] targetColliders = target.GetComponentsInChildren<Collider>();

        for (int i = 0; i < targetColliders.Length; i++) {
            targetColliders[i].enabled = true;
        }
    }

    const ushort SAVE_FILE_VERSION = 1;
    public override void Read(BinaryReader bin)
    {
        ushort ver = bin.ReadUInt16();
        // With any other version, nothing more is read and the frames are left as they were.
        if (ver == SAVE_FILE_VERSION) {
            ReadV1(bin);
        }
    }

    /// <summary>
    /// Reads what Write produces, in the same order: timestamps, angular velocity bounds, limb
    /// count, root positions, root velocities, packed limb data frame by frame, then final limb
    /// velocities.
    /// </summary>
    private void ReadV1(BinaryReader bin)
    {
        float[] timestamps;
        int count;
        ReadTimeStamps(bin, out count, out timestamps);

        if (count == 0) {
            return;
        }

        Vector3 minAngVel = ReplayFunctions.ReadVector3(bin);
        Vector3 maxAngVel = ReplayFunctions.ReadVector3(bin);
        // The limb count comes from the file, not from targetLimbs, so playback needs SetTargets
        // with the same limbs in the same order.
        int limbCount = bin.ReadUInt16();

        Vector3[] rootPositions = ReplayFunctions.DecodePositions(bin, timestamps);
        Vector3[] rootVelocities = ReplayFunctions.DecodeVelocities(bin, count);

        frames = new List<Frame>(count);
        for (int i = 0; i < count; ++i)
        {
            var fr = new RagdollFrame();
            fr.limbs = new RagdollFrame.Bone[limbCount];
            for (int j = 0; j < limbCount; ++j)
            {
                ReplayFunctions.DecodeRotAndAngVel(bin, out fr.limbs[j].rotation, out fr.limbs[j].angularVelocity, minAngVel, maxAngVel);
            }
            fr.rootBonePosition = rootPositions[i];
            fr.rootBoneVelocity = rootVelocities[i];

            frames.Add(fr);
        }

        // The final velocities are scaled by the angular velocity bounds because Write folds them
        // into that same min/max.
        this.ragdollFinalVelocities = new Vector3[limbCount];
        for (int i = 0; i < limbCount; ++i)
        {
            ragdollFinalVelocities[i] = ReplayFunctions.ReadVector3(bin, minAngVel, maxAngVel);
        }
    }

    public override void Write(BinaryWriter bin)
    {
        bin.Write(SAVE_FILE_VERSION);
        float[] timestamps;
        int count;
        WriteTimeStamps(bin, out count, out timestamps);
        if (count == 0) {
            return;
        }

        // The bounds start at zero, so the range always contains zero. They widen over every
        // limb's angular velocity in every frame and over the final velocities, giving one range
        // that EncodeRotAndAngVel and WriteVector3 scale into [0, 1].
        Vector3 minAngVel = Vector3.zero;
        Vector3 maxAngVel = Vector3.zero;

        for (int i = 0; i < frames.Count; ++i)
        {
            var fr = frames[i] as RagdollFrame;

            for (int j = 0; j < fr.limbs.Length; ++j)
            {
                ReplayFunctions.MinMax(ref minAngVel, ref maxAngVel, fr.limbs[j].angularVelocity);
            }
        }

        for (int i = 0; i < ragdollFinalVelocities.Length; ++i)
        {
            ReplayFunctions.MinMax(ref minAngVel, ref maxAngVel, ragdollFinalVelocities[i]);
        }

        ReplayFunctions.WriteVector3(minAngVel, bin);
        ReplayFunctions.WriteVector3(maxAngVel, bin);
        // Written from targetLimbs, so it must equal each frame's limbs.Length for ReadV1 to parse
        // the packed block.
        bin.Write((ushort)targetLimbs.Length);

        Vector3[] rootPositions = frames.ConvertAll(fr => (fr as RagdollFrame).rootBonePosition).ToArray();
        ReplayFunctions.EncodePositions(bin, timestamps, rootPositions);

        Vector3[] rootVelocities = frames.ConvertAll(fr => (fr as RagdollFrame).rootBoneVelocity).ToArray();
        ReplayFunctions.EncodeVelocities(bin, rootVelocities);

        for (int i = 0; i < frames.Count; ++i)
        {
            var fr = frames[i] as RagdollFrame;

            for (int j = 0; j < fr.limbs.Length; ++j)
            {
                ReplayFunctions.EncodeRotAndAngVel(bin, fr.limbs[j].rotation, fr.limbs[j].angularVelocity, minAngVel, maxAngVel);
            }
        }

        for (int i = 0; i < ragdollFinalVelocities.Length; ++i)
        {
            ReplayFunctions.WriteVector3(ragdollFinalVelocities[i], minAngVel, maxAngVel, bin);
        }
    }
}
