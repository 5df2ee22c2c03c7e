/*
 * Records a Rigidbody's world centre of mass, velocity, rotation and angular velocity each frame.
 * It replays them by interpolating between pairs of frames, and saves and loads them in a compact
 * binary form. RecordFrame and Read fill the shared frames list; Interpolate and ReturnPhysics
 * read it back and drive the target body. The velocity setting changes the frame contents, the
 * playback path and the binary layout, and it is not stored in the data. So
 * DisableVelocityRecording must be called before recording, writing or reading, and a reader needs
 * the same setting as the writer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class RigidBodyRecordingStream : BaseRecordingStream
{
	Rigidbody target;

	/// <summary>
	/// When false, recorded velocities stay at zero and playback blends only position and rotation.
	/// </summary>
	bool bUsingVelocity = true;

	/// <summary>
	/// Write puts this first as a UInt16, and Read decodes only data that carries this value.
	/// </summary>
	const int SAVE_FILE_VERSION = 1;

	[Serializable]
	public class RigidBodyFrame : BaseRecordingStream.Frame
	{
		public Vector3 position;
		public Vector3 velocity;
		public Quaternion rotation;
		public Vector3 angularVelocity;
	}

	/// <summary>
	/// Consulted only while velocities are recorded; without them, position is always a plain lerp.
	/// </summary>
	public ReplayFunctions.InterpolateMode interpolateMode = ReplayFunctions.InterpolateMode.Parabolic;

	public RigidBodyRecordingStream()
	{
	}

	public RigidBodyRecordingStream(int framesToAllocate)
	{
		// Presizes the list so that recording up to this many frames does not grow it.
		frames = new List<Frame>(framesToAllocate);
	}

	public void SetTargets(Rigidbody target)
	{
		this.target = target;
	}

	public void DisableVelocityRecording()
	{
		bUsingVelocity = false;
	}

	public override void RecordFrame()
	{
		base.RecordFrame();

		RigidBodyFrame fr = new RigidBodyFrame();
		// Stores the world centre of mass, not the transform position; Interpolate subtracts the
		// rotated local centre of mass to get the transform position back.
		fr.position = target.worldCenterOfMass;

		if (bUsingVelocity)
			fr.velocity = target.velocity;

		fr.rotation = target.rotation;

		if (bUsingVelocity)
			fr.angularVelocity = target.angularVelocity;

		frames.Add(fr);
	}

	public override void Interpolate(Frame fr1_, Frame fr2_, float interpolation, float frametime)
	{
		RigidBodyFrame fr1 = fr1_ as RigidBodyFrame;
		RigidBodyFrame fr2 = fr2_ as RigidBodyFrame;

		if (bUsingVelocity)
		{
			Vector3 pos = Vector3.zero;
			if (interpolateMode == ReplayFunctions.InterpolateMode.Parabolic)
			{
				pos = ReplayFunctions.ParabolicInterpolate(fr1.position, fr1.velocity, fr2.position, fr2.velocity, interpolation, frametime);
			}
			else if (interpolateMode == ReplayFunctions.InterpolateMode.Spline)
			{
				pos = ReplayFunctions.Interpolate(fr1.position, fr1.velocity, fr2.position, fr2.velocity, interpolation, frametime);
			}
			else if (interpolateMode == ReplayFunctions.InterpolateMode.Lerp)
			{
				pos = Vector3.Lerp(fr1.position, fr2.position, interpolation);
			}

			// Rotation always uses both frames' angular velocities, whatever interpolateMode is.
			Quaternion rot = ReplayFunctions.Interpolate(fr1.rotation, fr1.angularVelocity, fr2.rotation, fr2.angularVelocity, interpolation, frametime);
			target.transform.position = pos - rot * target.centerOfMass;
			target.transform.rotation = rot;

			// Blends the body's velocities too; for example, halfway between (0,2,0) and (0,4,0)
			// gives (0,3,0).
			target.velocity = Vector3.Lerp(fr1.velocity, fr2.velocity, interpolation);
			target.angularVelocity = Vector3.Lerp(fr1.angularVelocity, fr2.angularVelocity, interpolation);
		}
		else
		{
			Quaternion rot = Quaternion.Lerp(fr1.rotation, fr2.rotation, interpolation);
			target.transform.position = Vector3.Lerp(fr1.position, fr2.position, interpolation) - rot * target.centerOfMass;
			target.transform.rotation = rot;
		}
	}

	public override void FinishedPlayback()
	{
		base.FinishedPlayback();

		if (bReturnPhysics)
		{
			ReturnPhysics();
		}
	}

	// Return control to the physics engine
	public override void ReturnPhysics()
	{
		// Needs at least one frame, because it reads the last recorded frame to resume physics.
		RigidBodyFrame fr = frames[frames.Count - 1] as RigidBodyFrame;

		target.isKinematic = false;

		if (bUsingVelocity)
		{
			target.velocity = fr.velocity;
			target.angularVelocity = fr.angularVelocity;
		}
		else
		{
		}
	}

	public override void Read(BinaryReader bin)
	{
		// Any other version reads nothing further and leaves frames as they were.
		int saveVersion = bin.ReadUInt16();
		if (saveVersion == SAVE_FILE_VERSION)
		{
			ReadV1(bin);
			return;
		}
	}

	void ReadV1(BinaryReader bin)
	{
		int FrameCount;
		float[] timeStamps;

		ReadTimeStamps(bin, out FrameCount, out timeStamps);
		// An empty recording stops right after the timestamps, matching the early return in Write.
		if (FrameCount == 0)
		{
			frames = new List<Frame>();
			return;
		}

		Vector3[] positions = ReplayFunctions.DecodePositions(bin, timeStamps);

		Vector3[] velocities = null;
		Quaternion[] rotations = null;
		Vector3 compResVelocity = Vector3.zero;
		Vector3 compResAngVel = Vector3.zero;

		// Must mirror Write's order: velocities, the angular-velocity min and max, then one
		// rotation and angular velocity record per frame; otherwise, encoded rotations.
		if (bUsingVelocity)
		{
			velocities = ReplayFunctions.DecodeVelocities(bin, FrameCount);
			compResVelocity = ReplayFunctions.ReadVector3(bin);
			compResAngVel = ReplayFunctions.ReadVector3(bin);
		}
		else
		{
			rotations = ReplayFunctions.DecodeRotations(bin, timeStamps);
		}

		frames = new List<Frame>(FrameCount);
		for (int a = 0; a < FrameCount; a++)
		{
			RigidBodyFrame fr = new RigidBodyFrame();
			fr.position = positions[a];

			if (bUsingVelocity)
			{
				fr.velocity = velocities[a];

				// Reads this frame's record straight from the stream, so the records must come in
				// frame order after the range vectors.
				ReplayFunctions.DecodeRotAndAngVel(bin, out fr.rotation, out fr.angularVelocity, compResVelocity, compResAngVel);
			}
			else
			{
				fr.rotation = rotations[a];
			}

			frames.Add(fr);
		}
	}

	public override void Write(BinaryWriter bin)
	{
		bin.Write((UInt16) SAVE_FILE_VERSION);

		int FrameCount;
		float[] timeStamps;
		WriteTimeStamps(bin, out FrameCount, out timeStamps);
		if (FrameCount == 0)
			return;

		// Per-component range of angular velocity over all frames, used to encode each frame; for
		// example, (1,0,-2) and (3,-1,0) give min (1,-1,-2) and max (3,0,0).
		Vector3 minAngVel = new Vector3();
		Vector3 maxAngVel = new Vector3();

		if (bUsingVelocity)
		{
			minAngVel = Vector3.one * float.MaxValue;
			maxAngVel = Vector3.one * float.MinValue;

			for (int a = 0; a < frames.Count; a++)
			{
				RigidBodyFrame fr = frames[a] as RigidBodyFrame;

				maxAngVel = Vector3.Max(maxAngVel, fr.angularVelocity);
				minAngVel = Vector3.Min(minAngVel, fr.angularVelocity);
			}
		}

		Vector3[] positions = frames.ConvertAll<Vector3>(fr => (fr as RigidBodyFrame).position).ToArray();
		ReplayFunctions.EncodePositions(bin, timeStamps, positions);

		if (bUsingVelocity)
		{
			Vector3[] velocities = frames.ConvertAll<Vector3>(fr => (fr as RigidBodyFrame).velocity).ToArray();
			ReplayFunctions.EncodeVelocities(bin, velocities);
			ReplayFunctions.WriteVector3(minAngVel, bin);
			ReplayFunctions.WriteVector3(maxAngVel, bin);

			for (int a = 0; a < frames.Count; a++)
			{
				RigidBodyFrame fr = frames[a] as RigidBodyFrame;

				ReplayFunctions.EncodeRotAndAngVel(bin, fr.rotation, fr.angularVelocity, minAngVel, maxAngVel);
			}
		}
		else
		{
			Quaternion[] rotations = frames.ConvertAll<Quaternion>(fr => (fr as RigidBodyFrame).rotation).ToArray();
			ReplayFunctions.EncodeRotations(bin, timeStamps, rotations);
		}
	}
}
