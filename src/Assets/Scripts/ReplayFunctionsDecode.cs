/*
 * Reads one packed rotation and angular velocity from a replay stream: nine bytes become three
 * 24-bit words, whose six 12-bit fields give three rotation components and three angular-velocity
 * components.
 */
using UnityEngine;
using System.IO;

public partial class ReplayFunctions {
    #region MininetCompression

    // Reverse of EncodeRotAndAngVel: three 24-bit words, each holding two 12-bit values
    public static void DecodeRotAndAngVel (BinaryReader bin, out Quaternion rot, out Vector3 angVel, Vector3 minAngVel, Vector3 maxAngVel) {
        byte[] bytes = bin.ReadBytes(9);
        uint[] f2c = new uint[3];
        for (int i = 0; i < 3; ++i) {
            for (int j = 0; j < 3; ++j) {
                // Each word is assembled little-endian: the first of its three bytes is the lowest
                // eight bits.
                f2c[i] |= (uint)bytes[3 * i + j] << (j * 8);
            }
        }

        // A field of 2048 gives 0, 4095 gives 1 and 0 gives about -1.0005.
        float x = ((int)((f2c[0] >> 0) & 4095) - 2048) / 2047f;
        float y = ((int)((f2c[0] >> 12) & 4095) - 2048) / 2047f;
        float z = ((int)((f2c[1] >> 0) & 4095) - 2048) / 2047f;
        rot = FixedToQuaternion(new Vector3(x, y, z));

        // Each field becomes 0..1 and is then stretched per axis over min..max, so 0 gives the
        // minimum and 4095 the maximum.
        angVel = new Vector3(((f2c[1] >> 12) & 4095) / 4095f, ((f2c[2] >> 0) & 4095) / 4095f, ((f2c[2] >> 12) & 4095) / 4095f);
        for (int i = 0; i < 3; ++i) {
            angVel[i] = angVel[i] * (maxAngVel[i] - minAngVel[i]) + minAngVel[i];
        }
    }
    #endregion
}
