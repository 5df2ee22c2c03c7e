/*
 * Bit flags for vertex channels, combined with bitwise OR.
 */
using System;

[Flags]
public enum VertexChannels : ushort
{
    None    = 0,
    Colors  = 1 << 1,
    Normals = 1 << 2,
    UVs     = 1 << 4,
    /// <summary>
    /// Sets all sixteen bits, including bits that no named channel uses.
    /// </summary>
    All = ushort.MaxValue,
}
