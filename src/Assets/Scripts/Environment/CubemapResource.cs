using System.Collections;
using UnityEngine;

/// <summary>
/// Utility to load a cubemap from JPG resources.
/// </summary>
public class CubemapResource : MonoBehaviour
{
	/// <summary>
	/// Load the cubemap from resources with the given path to the JPG files and the requested cubemap size.
	/// Half size is used if shrink is true.
	/// The JPG data is buffered and processed at full size resulting in higher fidelity downsampled output than would
	/// otherwise be possible.
	/// Cubemap resource loading can also be configured to be done synchronously or asynchronously.
	/// An exsiting Cubemap can be passed in and overwritten.
	/// Optionally perform an action after the load completes.
	/// </summary>	
	public static void LoadFromResources(string path, int size, bool shrink,
		Cubemap existing, bool loadAsync = true, System.Action<Cubemap> onLoaded = null)
	{
		// The coroutine runs on Global.instance because a static method has no MonoBehaviour of
		// its own to start it on.
		Global.instance.StartCoroutine(LoadFromResourcesCo(path, size, shrink, existing, loadAsync, onLoaded));
	}

	/// <summary>
	/// See the LoadFromResources function for usage information.
	/// This coroutine loads the cubemap data from the resource path, and creates or overwrites a cubemap.
	/// Asynchronous vs synchronous loading is supported.
	/// Will run the callback at completion.
	/// </summary>
	private static IEnumerator LoadFromResourcesCo(string path, int size, bool shrink, Cubemap existing, bool loadAsync, System.Action<Cubemap> onLoaded)
	{
		// determine the size of the cubemap
		// the size is compute even if an existing is provided to be safe
		// if shrinking we allocate buffers at the full size for a higher fidelity result
		int cubemapSize = shrink ? size / 2 : size;
		
		// if we are shrinking we must use an uncompressed format, because we cannot encode/decode at runtime
		TextureFormat cubemapFormat = shrink ? TextureFormat.RGB565 : TextureFormat.RGB24;

		// allocate new cubemap or use the existing if not null
		Cubemap cubemap = (existing != null) ? existing : new Cubemap(cubemapSize, cubemapFormat, false);
		
		// load each face of the cubemap from the resource path
		for (int face = 0; face < 6; ++face)
		{
			// synchronous or asynchronous resource load
			byte[] textBytes = null;
			if (!loadAsync)
			{
				textBytes = Resources.Load<TextAsset>(string.Format("{0}{1}.jpg", path, face)).bytes;
			}
			else
			{
				// The face index 0 to 5 is appended to path, so "Sky/" gives "Sky/0.jpg" through
				// "Sky/5.jpg", in CubemapFace order.
				ResourceRequest resourceRequest = Resources.LoadAsync<TextAsset>(string.Format("{0}{1}.jpg", path, face));
				// Each face yields here, so in async mode the callback arrives on a later frame.
				yield return resourceRequest;
				textBytes = ((TextAsset)resourceRequest.asset).bytes;
			}

			// allocate full size texture buffer and load the image RGB data
			Texture2D buffer = new Texture2D(16, 16, TextureFormat.RGB24, shrink);
			// The decoded pixel count must match the cubemap face size, including for an existing
			// cubemap.
			buffer.LoadImage(textBytes);
			
			// read the full size pixels, or the half size mip level when shrinking
			Color[] pixels = buffer.GetPixels(shrink ? 1 : 0);

			// clean up the buffer texture
			Destroy(buffer);
			
			// set the pixels to the proper cubemap face
			cubemap.SetPixels(pixels, (CubemapFace) face);
		}
		
		// finish the cubemap
		cubemap.Apply();

		// done, perform callback and finish
		if (onLoaded != null)
			onLoaded(cubemap);
	}
}
