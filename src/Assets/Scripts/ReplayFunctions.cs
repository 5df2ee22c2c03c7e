/*
 * Turns replay data into compact binary and back, and supplies the blends used during playback.
 * Values are quantized to 16-bit fixed point, either directly in [0, 1] or [-1, 1] or after
 * mapping onto a min/max range written ahead of the data. Quaternions are stored as x, y, z with w
 * rebuilt on read, after a sign flip keeps w from being negative. Whole tracks of positions,
 * velocities and timestamps are written as a float header followed by 16-bit offsets. Each Decode
 * call must get the same count or timestamps that its Encode call used.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

public partial class ReplayFunctions {
    /// <summary>
    /// Chooses how RagdollRecordingStream blends the root position between two frames.
    /// </summary>
    public enum InterpolateMode
    {
        Lerp,
        Parabolic,
        Spline
    }

    public static Vector3 ParabolicInterpolate (Vector3 position0, Vector3 velocity0,
        Vector3 position1, Vector3 velocity1, float t, float frametime) {
        return Vector3.Lerp(position0, position1, t);
    }

    public static Vector3 Interpolate (Vector3 position0, Vector3 velocity0,
        Vector3 position1, Vector3 velocity1, float t, float frametime) {
        return Vector3.Lerp(position0, position1, t);
    }
    /// <summary>
    /// Quaternion.Lerp normalizes its result, so the blend is a valid rotation, though its speed is
    /// not constant as it would be with Slerp.
    /// </summary>
    public static Quaternion Interpolate (Quaternion rotation0, Vector3 velocity0,
        Quaternion rotation1, Vector3 velocity1, float t, float frametime) {
        return Quaternion.Lerp(rotation0, rotation1, t);
    }

    /// <summary>
    /// Uncrushed writes three 4-byte floats. Crushed writes three unsigned 16-bit values and
    /// expects each component in [0, 1]. ReadVector3 must be called with the same flag.
    /// </summary>
    public static void WriteVector3 (Vector3 v, BinaryWriter bin, bool crushed = false) {
        if (!crushed) {
            bin.Write(v.x);
            bin.Write(v.y);
            bin.Write(v.z);
        } else {
            WriteUnsignedFixedPoint(v.x, bin);
            WriteUnsignedFixedPoint(v.y, bin);
            WriteUnsignedFixedPoint(v.z, bin);
        }
    }

    public static Vector3 ReadVector3 (BinaryReader bin, bool crushed = false) {
        Vector3 v;
        if (!crushed) {
            v.x = bin.ReadSingle();
            v.y = bin.ReadSingle();
            v.z = bin.ReadSingle();
        } else {
            v.x = ReadUnsignedFixedPoint(bin);
            v.y = ReadUnsignedFixedPoint(bin);
            v.z = ReadUnsignedFixedPoint(bin);
        }
        return v;
    }

    /// <summary>
    /// Maps each component onto [0, 1] within min..max before crushing it. v is a struct copy, so
    /// the caller's vector is unchanged. With min 0, max 10 and a component of 2.5, the stored
    /// value is 0.25 * 65536 = 16384, and the ranged ReadVector3 turns it back into 2.5. Components
    /// outside min..max are clamped.
    /// </summary>
    public static void WriteVector3 (Vector3 v, Vector3 min, Vector3 max, BinaryWriter bin) {
        for (int i = 0; i < 3; ++i) {
            v[i] = (v[i] - min[i]) / (max[i] - min[i]);
        }
        WriteVector3(v, bin, true);
    }

    public static Vector3 ReadVector3 (BinaryReader bin, Vector3 min, Vector3 max) {
        Vector3 v = ReadVector3(bin, true);
        for (int i = 0; i < 3; ++i) {
            v[i] = v[i] * (max[i] - min[i]) + min[i];
        }
        return v;
    }

    // Signed
    public static void WriteFixedPoint (float v, BinaryWriter bin) {
        v *= 32768f; // 2^16 / 2
        bin.Write((short)Mathf.Clamp(v, short.MinValue, short.MaxValue));
    }

    public static float ReadFixedPoint (BinaryReader bin) {
        float v = bin.ReadInt16();
        v *= 0.000030517578f; // 1 / (2^16 / 2)
        return v;
    }

    // Unsigned
    public static void WriteUnsignedFixedPoint (float v, BinaryWriter bin) {
        v *= 65536f; // 2^16
        bin.Write((ushort)Mathf.Clamp(v, 0f, ushort.MaxValue));
    }

    public static float ReadUnsignedFixedPoint (BinaryReader bin) {
        float v = bin.ReadUInt16();
        v *= 0.000015258789f; // 1 / 2^16
        return v;
    }

    // This lets us cram all four into 3 16-bit floats
    public static Vector3 QuaternionToFixed (Quaternion q) {
        float x = q.x;
        float y = q.y;
        float z = q.z;
        float w = q.w;

        // Quaternion q and -q are same rotationally
        if (w < 0) {
            w = -w;
            x = -x;
            y = -y;
            z = -z;
        }

        // w is dropped. The sign flip above keeps it non-negative, so FixedToQuaternion can
        // rebuild it from a positive square root. For example, (0.6, 0, 0, -0.8) gives (-0.6, 0,
        // 0).
        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Assumes a unit quaternion and rebuilds w as sqrt(1 - x² - y² - z²), so (-0.6, 0, 0) gives w
    /// = 0.8. Quantization can push the sum of squares slightly past 1; w is then set to 0 instead
    /// of taking the root of a negative number.
    /// </summary>
    public static Quaternion FixedToQuaternion (Vector3 v) {
        float x = v.x;
        float y = v.y;
        float z = v.z;
        float wsqr = 1 - x * x - y * y - z * z;
        float w;
        if (wsqr < 0) {
            w = 0;
        } else {
            w = Mathf.Sqrt(wsqr);
        }

        return new Quaternion(x, y, z, w);
    }

    /// <summary>
    /// The flags pick one of four layouts: compressed fixed point is 6 bytes, compressed float 12,
    /// uncompressed signed fixed point 8 and uncompressed float 16. Compressed fixed point is
    /// shifted into [0, 1] because the crushed writer is unsigned. ReadQuaternion must get the same
    /// flags.
    /// </summary>
    public static void WriteQuaternion (Quaternion q, BinaryWriter bin, bool bFixedPoint = true, bool compress = true) {
        if (compress) {
            Vector3 v = ReplayFunctions.QuaternionToFixed(q);
            if (bFixedPoint) v = (v + Vector3.one) * 0.5f; // fixed point is unsigned: [-1, 1] to [0, 1]
            WriteVector3(v, bin, bFixedPoint);
        } else if (bFixedPoint) {
            WriteFixedPoint(q.x, bin);
            WriteFixedPoint(q.y, bin);
            WriteFixedPoint(q.z, bin);
            WriteFixedPoint(q.w, bin);
        } else {
            bin.Write(q.x);
            bin.Write(q.y);
            bin.Write(q.z);
            bin.Write(q.w);
        }
    }

    public static Quaternion ReadQuaternion (BinaryReader bin, bool bFixedPoint = true, bool compress = true) {
        Quaternion q;
        if (compress) {
            Vector3 v = ReadVector3(bin, bFixedPoint);
            if (bFixedPoint) v = v * 2f - Vector3.one;
            q = ReplayFunctions.FixedToQuaternion(v);
        } else if (bFixedPoint) {
            float xfp = ReadFixedPoint(bin);
            float yfp = ReadFixedPoint(bin);
            float zfp = ReadFixedPoint(bin);
            float wfp = ReadFixedPoint(bin);
            q = new Quaternion(xfp, yfp, zfp, wfp);
        } else {
            float x = bin.ReadSingle();
            float y = bin.ReadSingle();
            float z = bin.ReadSingle();
            float w = bin.ReadSingle();
            q = new Quaternion(x, y, z, w);
        }
        return q;
    }

    #region SerdeHelperFunctions
    /// <summary>
    /// Every list writer starts with a ushort count, so a list needs at most 65535 items for the
    /// reader to see the same length. Here each item is cast to sbyte, so values outside -128..127
    /// wrap: 200 is read back as -56.
    /// </summary>
    public static void WriteInt8List (List<int> items, BinaryWriter bin) {
        bin.Write((ushort)items.Count);
        for (int i = 0; i < items.Count; ++i) {
            bin.Write((sbyte)items[i]);
        }
    }

    /// <summary>
    /// Every list reader appends to the given list, so pass an empty one. Setting Capacity below
    /// the list's current Count throws.
    /// </summary>
    public static void ReadInt8List (List<int> items, BinaryReader bin) {
        int count = bin.ReadUInt16();
        items.Capacity = count;
        for (int i = 0; i < count; ++i) {
            items.Add(bin.ReadSByte());
        }
    }

    /// <summary>
    /// After the ushort cast, Convert.ToByte throws OverflowException for anything above 255, so
    /// items must be in 0..255.
    /// </summary>
    public static void WriteUInt8List (List<int> items, BinaryWriter bin) {
        bin.Write((ushort)items.Count);
        for (int i = 0; i < items.Count; ++i) {
            bin.Write(System.Convert.ToByte((ushort)items[i]));
        }
    }

    public static void ReadUInt8List (List<int> items, BinaryReader bin) {
        int count = bin.ReadUInt16();
        items.Capacity = count;
        for (int i = 0; i < count; ++i) {
            items.Add(System.Convert.ToUInt16(bin.ReadByte()));
        }
    }

    public static void WriteInt16List (List<int> items, BinaryWriter bin) {
        bin.Write((ushort)items.Count);
        for (int i = 0; i < items.Count; ++i) {
            bin.Write((short)items[i]);
        }
    }

    public static void ReadInt16List (List<int> items, BinaryReader bin) {
        int count = bin.ReadUInt16();
        items.Capacity = count;
        for (int i = 0; i < count; ++i) {
            items.Add(bin.ReadInt16());
        }
    }

    public static void WriteUInt16List (List<int> items, BinaryWriter bin) {
        bin.Write((ushort)items.Count);
        for (int i = 0; i < items.Count; ++i) {
            bin.Write((ushort)items[i]);
        }
    }

    public static void ReadUInt16List (List<int> items, BinaryReader bin) {
        int count = bin.ReadUInt16();
        items.Capacity = count;
        for (int i = 0; i < count; ++i) {
            items.Add(bin.ReadUInt16());
        }
    }

    public static void WriteInt32List (List<int> items, BinaryWriter bin) {
        bin.Write((ushort)items.Count);
        for (int i = 0; i < items.Count; ++i) {
            bin.Write(items[i]);
        }
    }

    public static void ReadInt32List (List<int> items, BinaryReader bin) {
        int count = bin.ReadUInt16();
        items.Capacity = count;
        for (int i = 0; i < count; ++i) {
            items.Add(bin.ReadInt32());
        }
    }

    public static void WriteFloatList (List<float> items, BinaryWriter bin) {
        bin.Write((ushort)items.Count);
        for (int i = 0; i < items.Count; ++i) {
            bin.Write(items[i]);
        }
    }
    public static void ReadFloatList (List<float> items, BinaryReader bin) {
        int count = bin.ReadUInt16();
        items.Capacity = count;
        for (int i = 0; i < count; ++i) {
            items.Add(bin.ReadSingle());
        }
    }
    /// <summary>
    /// Each item goes through WriteFixedPoint, so it should lie in [-1, 1]; anything outside is
    /// clamped.
    /// </summary>
    public static void WriteFixedPointList (List<float> items, BinaryWriter bin) {
        bin.Write((ushort)items.Count);
        for (int i = 0; i < items.Count; ++i) {
            ReplayFunctions.WriteFixedPoint(items[i], bin);
        }
    }
    public static void ReadFixedPointList (List<float> items, BinaryReader bin) {
        int count = bin.ReadUInt16();
        items.Capacity = count;
        for (int i = 0; i < count; ++i) {
            items.Add(ReplayFunctions.ReadFixedPoint(bin));
        }
    }
    #endregion
    #region MininetCompression

    /// <summary>
    /// Packs one limb into 9 bytes: three 24-bit words, each holding two 12-bit fields, written low
    /// byte first. x, y and z are negated when w is negative, as in QuaternionToFixed, and mapped
    /// by 2048 + c * 2047, so -1 gives 1 and 1 gives 4095. Angular velocity is scaled to [0, 1]
    /// within the bounds and then multiplied by 4095.
    /// </summary>
    public static void EncodeRotAndAngVel (BinaryWriter bin, Quaternion rot, Vector3 angVel, Vector3 minAngVel, Vector3 maxAngVel) {
        float[] values = new float[] { rot.x, rot.y, rot.z };
        if (rot.w < 0) {
            for (int i = 0; i < 3; ++i) {
                values[i] = -values[i];
            }
        }
        // angVel must lie within the bounds. RagdollRecordingStream.Write gets this by computing
        // the bounds from every frame.
        for (int i = 0; i < 3; ++i) {
            angVel[i] = (angVel[i] - minAngVel[i]) / (maxAngVel[i] - minAngVel[i]);
        }

        // Identity rotation with angular velocity at minAngVel gives word 0 = 2048 | 2048 << 12 =
        // 0x800800, stored as bytes 00 08 80.
        uint[] f2c = new uint[3];
        f2c[0] = (uint)(2048 + values[0] * 2047) << 0;
        f2c[0] |= (uint)(2048 + values[1] * 2047) << 12;
        f2c[1] = (uint)(2048 + values[2] * 2047) << 0;
        f2c[1] |= (uint)(angVel[0] * 4095) << 12;
        f2c[2] = (uint)(angVel[1] * 4095) << 0;
        f2c[2] |= (uint)(angVel[2] * 4095) << 12;
        byte[] bytes = new byte[9];
        for (int i = 0; i < 3; ++i) {
            for (int j = 0; j < 3; ++j) {
                bytes[3 * i + j] = (byte)((f2c[i] >> (j * 8)) & 255);
            }
        }

        bin.Write(bytes);
    }

    /// <summary>
    /// Stores a position track as a straight line from the first to the last position over time,
    /// plus per-frame offsets from that line. It writes lerp0, lerp1 and range as floats, then
    /// three ushorts per frame. timestamps and positions must be the same length, with at least one
    /// entry.
    /// </summary>
    public static void EncodePositions (BinaryWriter bin, float[] timestamps, Vector3[] positions) {
        int numFrames = positions.Length;
        int lastFrame = numFrames - 1;
        float duration = Mathf.Max(timestamps[lastFrame] - timestamps[0], Mathf.Epsilon); // one frame: no NaN

        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        for (int i = 0; i < numFrames; ++i) {
            float tlerp = (timestamps[i] - timestamps[0]) / duration;
            Vector3 poslerp = Vector3.Lerp(positions[0], positions[lastFrame], tlerp);
            Vector3 delta = positions[i] - poslerp;
            MinMax(ref min, ref max, delta);
        }
        // Shifting both ends by min makes every offset fall in [0, range]. Example on x: positions
        // 0, 3 and 2 at times 0, 1 and 2 put the line at 1 for time 1, a deviation of 2, so range
        // is 2. Frame 1 is stored as 65535 and decodes to 1 + 2 = 3.
        Vector3 lerp0 = positions[0] + min;
        Vector3 lerp1 = positions[lastFrame] + min;
        Vector3 range = max - min;
        Vector3 conversion = new Vector3(65535.0f / range.x, 65535.0f / range.y, 65535.0f / range.z);

        WriteVector3(lerp0, bin);
        WriteVector3(lerp1, bin);
        WriteVector3(range, bin);

        for (int i = 0; i < numFrames; ++i) {
            float tlerp = (timestamps[i] - timestamps[0]) / duration;
            Vector3 poslerp = Vector3.Lerp(lerp0, lerp1, tlerp);
            Vector3 posoff = positions[i] - poslerp;
            Vector3 ushortsOff = Vector3.Scale(posoff, conversion);
            for (int d = 0; d < 3; ++d)
                bin.Write((ushort)Mathf.Clamp(ushortsOff[d], 0f, ushort.MaxValue));
        }
    }
    /// <summary>
    /// The timestamps must equal those used when encoding, because they set the frame count and
    /// place each frame on the line.
    /// </summary>
    public static Vector3[] DecodePositions (BinaryReader bin, float[] timestamps) {
        int numFrames = timestamps.Length;
        int lastFrame = numFrames - 1;
        float duration = Mathf.Max(timestamps[lastFrame] - timestamps[0], Mathf.Epsilon); // one frame: no NaN

        Vector3 lerp0 = ReadVector3(bin);
        Vector3 lerp1 = ReadVector3(bin);
        Vector3 range = ReadVector3(bin);
        Vector3 conversion = range / 65535.0f;

        Vector3[] positions = new Vector3[numFrames];
        for (int i = 0; i < numFrames; ++i) {
            float tlerp = (timestamps[i] - timestamps[0]) / duration;
            Vector3 poslerp = Vector3.Lerp(lerp0, lerp1, tlerp);
            Vector3 ushortsOff = Vector3.zero;
            for (int d = 0; d < 3; ++d)
                ushortsOff[d] = bin.ReadUInt16();
            Vector3 posoff = Vector3.Scale(ushortsOff, conversion);
            positions[i] = poslerp + posoff;
        }
        return positions;
    }

    /// <summary>
    /// Reuses the position track coding on the x, y and z that QuaternionToFixed returns;
    /// DecodeRotations rebuilds w.
    /// </summary>
    public static void EncodeRotations (BinaryWriter bin, float[] timestamps, Quaternion[] rotations) {
        Vector3[] fixedPoints = new Vector3[rotations.Length];
        for (int i = 0; i < rotations.Length; ++i) {
            fixedPoints[i] = ReplayFunctions.QuaternionToFixed(rotations[i]);
        }
        EncodePositions(bin, timestamps, fixedPoints);
    }
    public static Quaternion[] DecodeRotations (BinaryReader bin, float[] timestamps) {
        Vector3[] points = DecodePositions(bin, timestamps);
        Quaternion[] rotations = new Quaternion[points.Length];
        for (int i = 0; i < rotations.Length; ++i) {
            rotations[i] = FixedToQuaternion(points[i]);
        }
        return rotations;
    }

    /// <summary>
    /// Quantizes each axis to 16 bits between the smallest and largest value seen. lower and upper
    /// are written as floats, then three ushorts per velocity. With lower 0 and upper 10, each step
    /// is 10 / 65535, about 0.00015. The count is not stored, so DecodeVelocities gets it from the
    /// caller.
    /// </summary>
    public static void EncodeVelocities (BinaryWriter bin, Vector3[] velocities) {
        Vector3 lower = Vector3.one * float.MaxValue;
        Vector3 upper = Vector3.one * float.MinValue;
        foreach (Vector3 v in velocities) {
            MinMax(ref lower, ref upper, v);
        }
        WriteVector3(lower, bin);
        WriteVector3(upper, bin);
        Vector3 range = upper - lower;
        Vector3 conversion = new Vector3();
        conversion.x = 65535.0f / range.x;
        conversion.y = 65535.0f / range.y;
        conversion.z = 65535.0f / range.z;

        foreach (Vector3 v in velocities) {
            Vector3 ushorts = Vector3.Scale(v - lower, conversion);
            bin.Write((ushort)Mathf.Clamp(ushorts.x, 0f, ushort.MaxValue));
            bin.Write((ushort)Mathf.Clamp(ushorts.y, 0f, ushort.MaxValue));
            bin.Write((ushort)Mathf.Clamp(ushorts.z, 0f, ushort.MaxValue));
        }
    }
    public static Vector3[] DecodeVelocities (BinaryReader bin, int count) {
        Vector3 lower = ReadVector3(bin);
        Vector3 upper = ReadVector3(bin);
        Vector3 range = upper - lower;
        Vector3 conversion = new Vector3();
        conversion.x = range.x / 65535.0f;
        conversion.y = range.y / 65535.0f;
        conversion.z = range.z / 65535.0f;

        Vector3[] velocities = new Vector3[count];
        for (int i = 0; i < count; ++i) {
            velocities[i].x = bin.ReadUInt16() * conversion.x + lower.x;
            velocities[i].y = bin.ReadUInt16() * conversion.y + lower.y;
            velocities[i].z = bin.ReadUInt16() * conversion.z + lower.z;
        }
        return velocities;
    }

    /// <summary>
    /// A single timestamp is written as one float. Otherwise each time is compared with evenly
    /// spaced times from start to end, and the offset from a line shifted by the most negative
    /// deviation is stored as a truncated ushort. Example: 0, 0.4 and 1.0 against 0, 0.5 and 1.0
    /// gives min -0.1, range 0.1 and offsetTime0 -0.1. Frames 0 and 1 are stored as 65535 and 0,
    /// which decode to 0 and 0.4.
    /// </summary>
    public static void EncodeTimestamps (BinaryWriter bin, float[] timestamps) {
        if (timestamps.Length == 1) {
            bin.Write(timestamps[0]);
            return;
        }

        int numFrames = timestamps.Length;
        int lastFrame = numFrames - 1;
        float start = timestamps[0];
        float end = timestamps[lastFrame];
        float duration = end - start;

        float min = 0;
        float max = 0;
        for (int i = 0; i < numFrames; ++i) {
            float linearTime = start + duration * ((float)i / (float)lastFrame);
            float delta = timestamps[i] - linearTime;
            min = Mathf.Min(min, delta);
            max = Mathf.Max(max, delta);
        }
        float offsetTime0 = start + min;
        float range = max - min;
        float conversion = 65535f / range;

        bin.Write(offsetTime0);
        bin.Write(duration);
        bin.Write(range);

        for (int i = 0; i < numFrames; ++i) {
            float offsetTime = offsetTime0 + duration * ((float)i / (float)lastFrame);
            float ushortTime = (timestamps[i] - offsetTime) * conversion;
            bin.Write((ushort)ushortTime);
        }
    }
    /// <summary>
    /// count must match the number of timestamps encoded. A count of 1 reads the single float
    /// written for one frame.
    /// </summary>
    public static float[] DecodeTimestamps (BinaryReader bin, int count) {
        if (count == 1) {
            return new float[] { bin.ReadSingle() };
        }

        int lastFrame = count - 1;
        float offsetTime0 = bin.ReadSingle();
        float duration = bin.ReadSingle();
        float range = bin.ReadSingle();
        float conversion = range / 65535f;

        float[] timestamps = new float[count];
        for (int i = 0; i < count; ++i) {
            float offsetTime = offsetTime0 + duration * ((float)i / (float)lastFrame);
            timestamps[i] = offsetTime + conversion * bin.ReadUInt16();
        }

        return timestamps;
    }

    /// <summary>
    /// Widens min and max component-wise to include v. The callers seed the bounds, and seeding
    /// them with zero keeps zero inside the range.
    /// </summary>
    public static void MinMax (ref Vector3 min, ref Vector3 max, Vector3 v) {
        min = Vector3.Min(min, v);
        max = Vector3.Max(max, v);
    }
    #endregion
}
