/*
 * Holds one mesh's indices and its optional colour, normal and UV arrays, and reads or writes them
 * as a binary record. A record holds the start nonce and the name, then the index count, vertex
 * count and channel mask. Next come the 16-bit indices, the positions and the present channels,
 * and finally a tail word: the end nonce XORed with the byte length since the name. FromMesh and
 * Write serve saving, while Read and ToMesh turn a record back into a Mesh after checking both
 * nonces and the length.
 */
using UnityEngine;
using BinaryReader = System.IO.BinaryReader;
using BinaryWriter = System.IO.BinaryWriter;

public class VertexFilteredMeshInfo
{
	public string name;

	public int[] indicies;

	public Vector3[] positions;
	public Color32[] colors;
	public Vector3[] normals;
	public Vector2[] uvs;

	/// <summary>
	/// A record starting with the old start nonce makes Read throw rather than return false.
	/// </summary>
	const uint MAGIC_NONCE0_OLD = 0x0856f6cb;
	const uint MAGIC_NONCE0     = 0xf8ec90a8;
	const uint MAGIC_NONCE1     = 0xda38e6bf;

	public VertexFilteredMeshInfo()
	{
	}

	public void Clear()
	{
		name = null;
		indicies = null;
		positions = null;
		colors = null;
		normals = null;
		uvs = null;
	}

	public Mesh ToMesh()
	{
		Mesh mesh = new Mesh();
		mesh.name = name;

		mesh.vertices = positions;

		if (colors  != null)                 mesh.colors32 = colors;
		if (normals != null)                 mesh.normals  = normals;
		if (uvs     != null)                 mesh.uv       = uvs;

		mesh.SetIndices(indicies, MeshTopology.Triangles, 0);
		mesh.RecalculateBounds();
		// Passing true releases the CPU-side copy, so the returned mesh cannot be read back from
		// script.
		mesh.UploadMeshData(true);

		return mesh;
	}

	static public VertexFilteredMeshInfo FromMesh(Mesh mesh, VertexChannels channels = VertexChannels.All)
	{
		var info = new VertexFilteredMeshInfo();
		info.name       = mesh.name;
		// Only submesh 0's indices are taken. Empty colour, normal or UV arrays become null, so
		// GetChannels leaves them out of the mask.
		info.indicies  = mesh.GetIndices(0);
		info.positions = mesh.vertices;

		info.colors  = null;
		info.normals = null;
		info.uvs     = null;

		if ((channels & VertexChannels.Colors) != 0)
		{
			var c = mesh.colors32;
			info.colors  = (c != null && c.Length > 0) ? c : null;
		}

		if ((channels & VertexChannels.Normals) != 0)
		{
			var n = mesh.normals;
			info.normals = (n != null && n.Length > 0) ? n : null;
		}

		if ((channels & VertexChannels.UVs) != 0)
		{
			var u = mesh.uv;
			info.uvs     = (u != null && u.Length > 0) ? u : null;
		}

		return info;
	}

	public VertexChannels GetChannels()
	{
		var channels = VertexChannels.None;

		if (colors  != null)  channels |= VertexChannels.Colors;
		if (normals != null)  channels |= VertexChannels.Normals;
		if (uvs     != null)  channels |= VertexChannels.UVs;

		return channels;
	}

	public void Write(BinaryWriter bin)
	{
		bin.Write(MAGIC_NONCE0);
		bin.Write(name);

		// start is taken after the name, so the length covers header and data only. For example, 6
		// indices and 4 coloured vertices give 10 + 12 + 60 = 82 bytes.
		uint start = (uint)bin.BaseStream.Position;

		var channels = GetChannels();

		bin.Write(indicies.Length);
		bin.Write(positions.Length);
		bin.Write((ushort)channels);

		foreach(var i in indicies)
			bin.Write((ushort)i);

		WriteVector3Array(bin, positions);

		// The mask from GetChannels decides both the header and which arrays follow, in the fixed
		// order colours, normals, UVs.
		if ((channels & VertexChannels.Colors)  != 0) WriteColor32Array(bin, colors);
		if ((channels & VertexChannels.Normals) != 0) WriteVector3Array(bin, normals);
		if ((channels & VertexChannels.UVs)     != 0) WriteVector2Array(bin, uvs);

		uint end = (uint)bin.BaseStream.Position;

		bin.Write(MAGIC_NONCE1 ^ (end - start));
	}

	public bool Read(BinaryReader bin)
	{
		Clear();

		uint magic = bin.ReadUInt32();
		if (magic == MAGIC_NONCE0_OLD)
			throw new System.Exception("Old format mesh bake! Change your cache version!");
		if (magic != MAGIC_NONCE0)
			return false;

		name = bin.ReadString();

		uint start = (uint)bin.BaseStream.Position;

		int indexCount = bin.ReadInt32();
		int vertexCount = bin.ReadInt32();
		VertexChannels channels = (VertexChannels) bin.ReadUInt16();

		// Zero or negative counts are rejected before anything is allocated.
		if ((indexCount <= 0) || (vertexCount <= 0))
			return false;

		// Per vertex this counts 12 bytes for a position, 3 for an RGB colour, 12 for a normal and
		// 8 for a UV. The 14 covers the 10-byte header after the name plus the 4-byte tail, and a
		// stream shorter than that end is rejected.
		int stride = 12;
		if ((channels & VertexChannels.Colors)  != 0) stride += 3;
		if ((channels & VertexChannels.Normals) != 0) stride += 12;
		if ((channels & VertexChannels.UVs)     != 0) stride += 8;

		// sanity test
		int end = (int)start + (indexCount * 2) + (vertexCount * stride) + 14;
		if (bin.BaseStream.Length < end)
			return false;

		indicies = new int[indexCount];
		for(int i=0; i < indexCount; ++i)
			indicies[i] = bin.ReadUInt16();

		positions = ReadVector3Array(bin, vertexCount);

		if ((channels & VertexChannels.Colors)  != 0) colors  = ReadColor32Array(bin, vertexCount);
		if ((channels & VertexChannels.Normals) != 0) normals = ReadVector3Array(bin, vertexCount);
		if ((channels & VertexChannels.UVs)     != 0) uvs     = ReadVector2Array(bin, vertexCount);

		// pos is taken before the tail, at the same point where Write measured end.
		uint pos = (uint)bin.BaseStream.Position;
		uint tail = bin.ReadUInt32();
		if (tail != (MAGIC_NONCE1 ^ (pos - start)))
			return false;

		return true;
	}

	internal void WriteVector2Array(BinaryWriter bin, Vector2[] vecs)
	{
		foreach(var v in vecs)
		{
			bin.Write(v.x);
			bin.Write(v.y);
		}
	}

	internal Vector2[] ReadVector2Array(BinaryReader bin, int count)
	{
		var r = new Vector2[count];
		for(int i=0; i < count; ++i)
		{
			r[i].x = bin.ReadSingle();
			r[i].y = bin.ReadSingle();
		}

		return r;
	}

	internal void WriteVector3Array(BinaryWriter bin, Vector3[] vecs)
	{
		foreach(var v in vecs)
		{
			bin.Write(v.x);
			bin.Write(v.y);
			bin.Write(v.z);
		}
	}

	internal Vector3[] ReadVector3Array(BinaryReader bin, int count)
	{
		var r = new Vector3[count];
		for(int i=0; i < count; ++i)
		{
			r[i].x = bin.ReadSingle();
			r[i].y = bin.ReadSingle();
			r[i].z = bin.ReadSingle();
		}

		return r;
	}

	internal void WriteColor32Array(BinaryWriter bin, Color32[] cols)
	{
		// Only RGB is stored; ReadColor32Array restores alpha as 255.
		foreach(var c in cols)
		{
			bin.Write(c.r);
			bin.Write(c.g);
			bin.Write(c.b);
		}
	}

	internal Color32[] ReadColor32Array(BinaryReader bin, int count)
	{
		var r = new Color32[count];
		for(int i=0; i < count; ++i)
		{
			r[i].r = bin.ReadByte();
			r[i].g = bin.ReadByte();
			r[i].b = bin.ReadByte();
			r[i].a = 255;
		}

		return r;
	}
}
