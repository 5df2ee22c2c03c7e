/*
 * Save handlers write into a memory buffer whose bytes are then optionally encrypted and written
 * out in one call, so a handler that throws leaves the target file as it was. Loads read the whole
 * file, decrypt it if asked and give the handler a read-only stream; any exception becomes a
 * logged warning and false. The backup trio rotates .tmp, .dat and .old on save and falls back
 * across them on load. Async reads run on the thread pool and report back through a Global waiter.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

/// <summary>
/// Files on the device: save data written with a backup (.tmp, .dat, .old), optionally encrypted,
/// and plain reads and writes, some of them off the main thread.
/// </summary>
public static class Persist
{
	public delegate void SaveDataHandler(Stream output);
	/// <summary>
	/// Returns whether the data was accepted; false makes LoadDataOrBackup move on to the next
	/// file.
	/// </summary>
	public delegate bool LoadDataHandler(Stream input);

	// Encrypted files are AES: the IV, then the data; the key is the app's own.
	static byte[] Key()
	{
		using (var sha = SHA256.Create())
		{
			// SHA-256 yields 32 bytes, so the cipher runs with a 256-bit key, the same on every
			// run of the same app.
			return sha.ComputeHash(Encoding.UTF8.GetBytes("Persist/" + UnityEngine.Application.identifier));
		}
	}

	static byte[] Encrypt(byte[] data)
	{
		using (var aes = Aes.Create())
		{
			aes.Key = Key();
			// A fresh IV for each write means the same data encrypts differently each time;
			// Decrypt reads it back from the head of the file.
			aes.GenerateIV();
			using (var output = new MemoryStream())
			{
				output.Write(aes.IV, 0, aes.IV.Length);
				using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					crypto.Write(data, 0, data.Length);
				}
				// The CryptoStream is disposed before ToArray so that it flushes its last, padded
				// block into output.
				return output.ToArray();
			}
		}
	}

	static byte[] Decrypt(byte[] data)
	{
		using (var aes = Aes.Create())
		{
			aes.Key = Key();
			// AES has a 128-bit block, so the IV is 16 bytes.
			byte[] iv = new byte[aes.BlockSize / 8];
			if (data.Length < iv.Length)
			{
				throw new CryptographicException("file too short");
			}
			Array.Copy(data, iv, iv.Length);
			aes.IV = iv;
			using (var decryptor = aes.CreateDecryptor())
			{
				// A wrong key or altered data usually fails the padding check here and throws,
				// which the load methods turn into false.
				return decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
			}
		}
	}

	public static void WriteAllBytes(string path, byte[] bytes, bool encrypt)
	{
		File.WriteAllBytes(path, encrypt ? Encrypt(bytes) : bytes);
	}

	static byte[] ReadAllBytes(string path, bool encrypt)
	{
		byte[] bytes = File.ReadAllBytes(path);
		return encrypt ? Decrypt(bytes) : bytes;
	}

	public static void WriteAllText(string path, string text, bool encrypt)
	{
		WriteAllBytes(path, Encoding.UTF8.GetBytes(text), encrypt);
	}

	public static string ReadAllText(string path, bool encrypt)
	{
		return Encoding.UTF8.GetString(ReadAllBytes(path, encrypt));
	}

	public static bool SaveDataToPath(string path, SaveDataHandler handler, bool encrypt)
	{
		try
		{
			using (var data = new MemoryStream())
			{
				handler(data);
				WriteAllBytes(path, data.ToArray(), encrypt);
			}
			return true;
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogWarning("Persist: could not save " + path + ": " + e.Message);
			return false;
		}
	}

	public static bool LoadDataFromPath(string path, LoadDataHandler handler, bool encrypt)
	{
		if (!File.Exists(path))
		{
			return false;
		}

		try
		{
			using (var data = new MemoryStream(ReadAllBytes(path, encrypt), false))
			{
				return handler(data);
			}
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogWarning("Persist: could not load " + path + ": " + e.Message);
			return false;
		}
	}

	// Writes the .tmp file, then the .dat becomes the .old and the .tmp the .dat.
	public static bool SaveDataWithBackup(string datPath, string tmpPath, string oldPath, SaveDataHandler handler, bool encrypt)
	{
		if (!SaveDataToPath(tmpPath, handler, encrypt))
		{
			return false;
		}

		try
		{
			if (File.Exists(datPath))
			{
				if (File.Exists(oldPath))
				{
					// File.Move throws when its target exists, hence the delete first.
					File.Delete(oldPath);
				}
				File.Move(datPath, oldPath);
			}
			// If the process stops between the two moves, no .dat exists but the .tmp still holds
			// the new data, which LoadDataOrBackup tries next.
			File.Move(tmpPath, datPath);
			return true;
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogWarning("Persist: could not replace " + datPath + ": " + e.Message);
			return false;
		}
	}

	// Tries the .dat, then the .tmp, then the .old, until the handler accepts one.
	public static bool LoadDataOrBackup(string datPath, string tmpPath, string oldPath, LoadDataHandler handler, bool encrypt)
	{
		return LoadDataFromPath(datPath, handler, encrypt)
			|| LoadDataFromPath(tmpPath, handler, encrypt)
			|| LoadDataFromPath(oldPath, handler, encrypt);
	}

	// Reads off the main thread; onCompletion is called on the main thread, with null when the read failed.
	static void ReadAsync<T>(Func<T> read, Action<T> onCompletion) where T : class
	{
		T result = null;
		var waiter = Global.CreateWaiter(() =>
		{
			onCompletion(result);
		});

		ThreadPool.QueueUserWorkItem(_ =>
		{
			try
			{
				result = read();
			}
			catch (Exception)
			{
				// Any failure, such as a missing file, a failed decryption or a short range,
				// reaches onCompletion as null.
				result = null;
			}
			Global.ReleaseWaiter(waiter);
		});
	}

	public static void ReadAllBytesAsync(string path, Action<byte[]> onCompletion, bool encrypt)
	{
		ReadAsync(() => ReadAllBytes(path, encrypt), onCompletion);
	}

	public static void ReadAllTextAsync(string path, Action<string> onCompletion, bool encrypt)
	{
		ReadAsync(() => ReadAllText(path, encrypt), onCompletion);
	}

	public static void ReadByteRangeAsync(string path, int start, int count, Action<byte[]> onCompletion)
	{
		ReadAsync(() =>
		{
			using (var file = File.OpenRead(path))
			{
				var bytes = new byte[count];
				// Seeking past the end does not throw; the first Read then returns 0 and the range
				// fails.
				file.Seek(start, SeekOrigin.Begin);
				int read = 0;
				while (read < count)
				{
					int n = file.Read(bytes, read, count - read);
					if (n == 0)
					{
						throw new EndOfStreamException();
					}
					read += n;
				}
				return bytes;
			}
		}, onCompletion);
	}
}
