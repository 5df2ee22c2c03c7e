using UnityEngine;
using System;
using System.IO;
using System.Runtime.InteropServices;

public class DraranorCompression
{
	const int COMPRESSION_LEVEL = 20;

#if (UNITY_IPHONE || UNITY_EDITOR) && !UNITY_EDITOR_WIN
	const string libName = "__Internal";
#else
	const string libName = "zstdlib";
#endif
    
    [DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
	private static extern int ZSTD_decompress(System.IntPtr dst, int dstCapacity, System.IntPtr src, int compressedSize);


    [DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
	private static extern int ZSTD_compress(System.IntPtr dst, int dstCapacity, System.IntPtr src, int compressedSize, int compressionLevel);


    [DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
	private static extern int ZSTD_compress_usingDict(System.IntPtr ctx, System.IntPtr dst, int dstCapacity, System.IntPtr src, int srcSize, System.IntPtr dict, int dictSize, int compressionLevel);


    [DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
	private static extern int ZSTD_decompress_usingDict(System.IntPtr ctx, System.IntPtr dst, int dstCapacity, System.IntPtr src, int srcSize, System.IntPtr dict, int dictSize);


    [DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
	private static extern ulong ZSTD_getDecompressedSize(System.IntPtr src, int compressedSize);

    [DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
	private static extern System.IntPtr ZSTD_createCCtx();

    [DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
	private static extern int ZSTD_freeCCtx(System.IntPtr dctx);

    [DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
	private static extern System.IntPtr ZSTD_createDCtx();

    [DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
	private static extern int ZSTD_freeDCtx(System.IntPtr dctx);

	[DllImport (libName, CallingConvention = CallingConvention.Cdecl)]
	private static extern int ZSTD_compressBound(int srcSize);

	public static void Compress(Stream inStream, Stream outStream)
	{
		int inLength = (int) (inStream.Length - inStream.Position);
		byte[] inBuffer = new byte[inLength];
		inStream.Read(inBuffer, 0, inLength);

		byte[] outBuffer = Compress(inBuffer);
		if (outBuffer == null)
			throw new Exception();

		outStream.Write(outBuffer, 0, outBuffer.Length);
	}

	public static byte[] Compress(byte[] inBuffer, int startIndex = 0, int length = 0)
	{
		IntPtr compressed = IntPtr.Zero, uncompressed = IntPtr.Zero;
		if (inBuffer == null || startIndex < 0 || startIndex + length > inBuffer.Length)
			throw new Exception();

		if (length <= 0)
			length = inBuffer.Length - startIndex;

		try
		{
			int uncompressedLength = length;
			uncompressed = Marshal.AllocHGlobal(uncompressedLength);
			Marshal.Copy(inBuffer, startIndex, uncompressed, uncompressedLength);

			int compressedCapacity = ZSTD_compressBound(uncompressedLength);
			compressed = Marshal.AllocHGlobal(compressedCapacity);

			int compressedLength = ZSTD_compress(compressed, compressedCapacity, uncompressed, uncompressedLength, COMPRESSION_LEVEL);

			byte[] outBuffer = new byte[compressedLength];
			Marshal.Copy(compressed, outBuffer, 0, compressedLength);
			return outBuffer;
		}
		catch
		{
			return null;
		}
		finally
		{
			Marshal.FreeHGlobal(uncompressed);
			Marshal.FreeHGlobal(compressed);
		}
	}

	public static void Compress(Stream inStream, Stream outStream, byte[] dictionary)
	{
		IntPtr uncompressed = IntPtr.Zero;
		IntPtr compressed = IntPtr.Zero;
		IntPtr dictBuffer = IntPtr.Zero;
		IntPtr cctx = IntPtr.Zero;
		try
		{
			int uncompressedLength = (int)inStream.Length;
			byte[] inBuffer = new byte[uncompressedLength];
			inStream.Read(inBuffer, 0, uncompressedLength);
			uncompressed = Marshal.AllocHGlobal(uncompressedLength);
			Marshal.Copy(inBuffer, 0, uncompressed, uncompressedLength);

			int compressedCapacity = ZSTD_compressBound(uncompressedLength);
			compressed = Marshal.AllocHGlobal(compressedCapacity);

			int dictBufferLength = dictionary.Length;
			dictBuffer = Marshal.AllocHGlobal(dictBufferLength);
			Marshal.Copy(dictionary, 0, dictBuffer, dictBufferLength);

			cctx = ZSTD_createCCtx();
			int compressedLength = ZSTD_compress_usingDict(cctx, compressed, compressedCapacity, uncompressed, uncompressedLength, dictBuffer, dictBufferLength, COMPRESSION_LEVEL);

			byte[] outBuffer = new byte[compressedLength];
			Marshal.Copy(compressed, outBuffer, 0, compressedLength);
			outStream.Write(outBuffer, 0, outBuffer.Length);
		}
		finally
		{
			ZSTD_freeCCtx(cctx);
			Marshal.FreeHGlobal(uncompressed);
			Marshal.FreeHGlobal(compressed);
			Marshal.FreeHGlobal(dictBuffer);
		}
	}

	public static MemoryStream Decompress(byte[] inBuffer)
	{
		IntPtr compressed = IntPtr.Zero, uncompressed = IntPtr.Zero;
		try
		{
			int inLength = inBuffer.Length;
			compressed = Marshal.AllocHGlobal(inLength);
			Marshal.Copy(inBuffer, 0, compressed, inLength);

			int outLength = (int)ZSTD_getDecompressedSize(compressed, inLength);
			uncompressed = Marshal.AllocHGlobal(outLength);

			int decompressedLength = ZSTD_decompress(uncompressed, outLength, compressed, inLength);

			byte[] outBuffer = new byte[decompressedLength];
			Marshal.Copy(uncompressed, outBuffer, 0, decompressedLength);
			return new MemoryStream(outBuffer);
		}
		finally
		{
			Marshal.FreeHGlobal(compressed);
			Marshal.FreeHGlobal(uncompressed);
		}
	}

	public static MemoryStream Decompress(Stream inStream)
	{
		IntPtr compressed = IntPtr.Zero, uncompressed = IntPtr.Zero;
		try
		{
			int inLength = (int)inStream.Length;
			byte[] inBuffer = new byte[inLength];
			inStream.Read(inBuffer, 0, inLength);
			compressed = Marshal.AllocHGlobal(inLength);
			Marshal.Copy(inBuffer, 0, compressed, inLength);

			int outLength = (int)ZSTD_getDecompressedSize(compressed, inLength);
			uncompressed = Marshal.AllocHGlobal(outLength);

			int decompressedLength = ZSTD_decompress(uncompressed, outLength, compressed, inLength);

			byte[] outBuffer = new byte[decompressedLength];
			Marshal.Copy(uncompressed, outBuffer, 0, decompressedLength);
			return new MemoryStream(outBuffer);
		}
		finally
		{
			Marshal.FreeHGlobal(compressed);
			Marshal.FreeHGlobal(uncompressed);
		}
	}

	public static MemoryStream Decompress(Stream inStream, byte[] dictionary)
	{
		IntPtr compressed = IntPtr.Zero, uncompressed = IntPtr.Zero, dictBuffer = IntPtr.Zero, dctx = IntPtr.Zero;
		try
		{
			int inLength = (int)inStream.Length;
			byte[] inBuffer = new byte[inLength];
			inStream.Read(inBuffer, 0, inLength);
			compressed = Marshal.AllocHGlobal(inLength);
			Marshal.Copy(inBuffer, 0, compressed, inLength);

			int outLength = (int)ZSTD_getDecompressedSize(compressed, inLength);
			uncompressed = Marshal.AllocHGlobal(outLength);

			int dictBufferLength = dictionary.Length;
			dictBuffer = Marshal.AllocHGlobal(dictBufferLength);
			Marshal.Copy(dictionary, 0, dictBuffer, dictBufferLength);

			dctx = ZSTD_createDCtx();
			int decompressedLength = ZSTD_decompress_usingDict(dctx, uncompressed, outLength, compressed, inLength, dictBuffer, dictBufferLength);

			byte[] outBuffer = new byte[decompressedLength];
			Marshal.Copy(uncompressed, outBuffer, 0, decompressedLength);
			return new MemoryStream(outBuffer);
		}
		finally
		{
			ZSTD_freeDCtx(dctx);
			Marshal.FreeHGlobal(compressed);
			Marshal.FreeHGlobal(uncompressed);
			Marshal.FreeHGlobal(dictBuffer);
		}
	}
}
