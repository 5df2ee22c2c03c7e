/*
 * Sets up the themed environment and the sky cubemap. On wake it applies the current theme's fog,
 * skybox, shadow distance, terrain trees and splat textures, and rebakes scene meshes when the
 * theme's state flags ask for it. On its first Update it renders the sky into a cubemap through
 * the Front camera and can then load the Main scene. The static members load a theme's six sky
 * faces from resources into a shared cubemap and material, keyed by currentTheme so the same theme
 * is not loaded twice, and Unload frees them.
 */
using UnityEngine;
using System;
using System.Collections;

public class SkyboxRenderer : MonoBehaviour
{
    public bool writeToDisk;
	
    public bool proceedToGame = true;
    public int faceSize = 1024;
	
	public int forceTheme = -1;

	private Camera camera;

	private bool rendered = false;

	private const string CACHE_VERSION = "0";
	
	/// <summary>
	/// Index of the theme whose faces are in currentTex, or -1 when none is loaded;
	/// LoadFromResources and Unload both compare against it.
	/// </summary>
	private static int currentTheme = -1;
	
	public static bool asyncLoadInProgress = false;

	public static Cubemap currentTex;
	public static Material skyMaterial;

	private static FileCache cache;

    private void Awake() {
		if (forceTheme >= 0) {
			ThemeInfo.SetTheme(forceTheme);
		}
		
		camera = transform.Find("Front").GetComponent<Camera>();
		camera.gameObject.SetActive(false);
		
		var theme = ThemeInfo.current;

		RenderSettings.fogColor = theme.envFogColor;
		RenderSettings.fogStartDistance = theme.envFogStart;
		RenderSettings.fogEndDistance = theme.envFogEnd;

		if (theme.envSky != null) {
			RenderSettings.skybox = theme.envSky;
		}

		QualitySettings.shadowDistance = 350;

		// modify terrain for theme!
		if ((theme.envTrees != null && theme.envTrees.Length > 0) || 
			(theme.envSplats != null && theme.envSplats.Length > 0)) {
		    // The terrain is swapped for a modified copy, so the original TerrainData keeps its
		    // trees and splats.
		    Terrain.activeTerrain.terrainData = ModifyTerrain(Terrain.activeTerrain.terrainData, theme);
		}

		int flags = VertexFilter.GetFlags(ThemeInfo.current.stateFlags);
		if (flags != 0) {
			GameObject meshes = GameObject.Find("Meshes");
			if (meshes != null) {
				MeshFilter[] filters = meshes.GetComponentsInChildren<MeshFilter>();

				for (int i = 0; i < filters.Length; i++) {
					VertexFilter.RebakeMesh(filters[i], flags);
				}
			}
		}
    }

    private TerrainData ModifyTerrain(TerrainData oldTerrain, ThemeInfo theme) {
		TerrainData newTerrain = TerrainData.Instantiate (oldTerrain);
		
		if (theme.envTrees != null && theme.envTrees.Length > 0) {
			newTerrain.treePrototypes = Array.ConvertAll(theme.envTrees, prefab => new TreePrototype() {prefab = prefab});
		}
		
		if (theme.envSplats != null && theme.envSplats.Length > 0) {
			Texture2D[] newSplats = theme.envSplats;
			SplatPrototype[] oldSplats = newTerrain.splatPrototypes;
			// Splat slots are matched by index. With 4 old slots and 2 theme textures, slots 0 and
			// 1 get the new textures with the old tiling and material settings, and slots 2 and 3
			// stay as they were. Any textures beyond the old count are dropped.
			SplatPrototype[] awesomeSplats = new SplatPrototype[oldSplats.Length];
			for (int i = 0; i < oldSplats.Length; i++) {
				if (i < newSplats.Length) {
					awesomeSplats[i] = new SplatPrototype();
					awesomeSplats[i].metallic = oldSplats[i].metallic;
					awesomeSplats[i].smoothness = oldSplats[i].smoothness;
					awesomeSplats[i].specular = oldSplats[i].specular;
					awesomeSplats[i].tileOffset = oldSplats[i].tileOffset;
					awesomeSplats[i].tileSize = oldSplats[i].tileSize;
					awesomeSplats[i].normalMap = oldSplats[i].normalMap;
					awesomeSplats[i].texture = newSplats[i];						
				} else {
					awesomeSplats[i] = oldSplats[i];
				}
			}
			newTerrain.splatPrototypes = awesomeSplats;
		}
		
		newTerrain.RefreshPrototypes();		
		
		return newTerrain;
	}
	
	public static void ApplySkybox(int theme=-1) {
		// With loadAsync false the coroutine has no yield, so it finishes inside StartCoroutine
		// and skyMaterial is ready for the check below.
		if (currentTex == null && !asyncLoadInProgress) {
			LoadFromResources(theme, false, null);
		}
		
		if (skyMaterial != null) {
			RenderSettings.skybox = skyMaterial;
		}
	}
	
	public static void Unload(int exceptTheme=-1) {
		if (exceptTheme < 0) {
			exceptTheme = ThemeInfo.currentIndex;
		}
		
		// Only a theme other than the one to keep is freed, so calling this for the kept theme
		// does nothing.
		if (currentTheme == exceptTheme) return;
		
		if (skyMaterial != null) {
			skyMaterial.SetTexture("_Tex", null);
		}
		
		if (currentTex != null) {
			Destroy(currentTex);
		}
		
		currentTex = null;
		currentTheme = -1;
	}
	
	public static void LoadFromResources(int theme = -1, bool loadAsync=true, System.Action onLoaded=null) {
		
		if (cache == null) {
		    cache = new FileCache("skybake");
		}
		
		if (theme < 0) {
			ThemeInfo.EnsureInit();
			theme = ThemeInfo.currentIndex;
		}
		
		// A theme already in the cubemap is not reloaded, and onLoaded is then not called.
		if (currentTheme == theme) return;
			
		Global.instance.StartCoroutine(LoadFromResourcesCo(theme, loadAsync, onLoaded));
	}
	
	static IEnumerator LoadFromResourcesCo(int theme, bool loadAsync, System.Action onLoaded) {
		asyncLoadInProgress = true;
		
		if (skyMaterial == null) {
			skyMaterial = new Material(Shader.Find("Custom/Skybox"));
			skyMaterial.name = "NewSky";
		} else {
			skyMaterial.SetTexture("_Tex", null);
		}

		int memSize = SystemInfo.systemMemorySize;
		// A reported size of 0 or less does not count as low. Devices with 768 MB or less get
		// 512-pixel RGB565 faces instead of 1024-pixel RGB24 ones.
		bool lowMem = (memSize > 0) && (memSize <= 768);
		int cubemapSize = lowMem ? 512 : 1024;
		TextureFormat cubemapFormat = lowMem ? TextureFormat.RGB565 : TextureFormat.RGB24;
		
		string themeName = ThemeInfoSet.instance.data[theme].name;
		
		// An existing cubemap is reused with its original size and format, whatever this device's
		// memory class.
		Cubemap cubemap = currentTex != null ? currentTex : new Cubemap(cubemapSize, cubemapFormat, false);
		
		for (int face=0; face < 6; ++face) {
			byte[] bytes = null;
			
			if (!loadAsync) {
                bytes = Resources.Load<TextAsset>(string.Format(Global.ResourceRoot + "/SkyBox/{0}/{1}.jpg", themeName, face)).bytes;
			} else {
				var request = Resources.LoadAsync<TextAsset>(string.Format(Global.ResourceRoot + "/SkyBox/{0}/{1}.jpg", themeName, face));
				yield return request;
				bytes = ((TextAsset)request.asset).bytes;
			}
			
			// LoadImage resizes the 16 by 16 buffer to the image. On low memory the buffer keeps
			// mipmaps and level 1 is read, so a 1024-pixel face yields 512-pixel data that fits
			// the smaller cubemap.
			Texture2D buffer = new Texture2D(16, 16, TextureFormat.RGB24, lowMem);
			buffer.LoadImage(bytes);
			
			var colors = buffer.GetPixels(lowMem ? 1: 0);
			Destroy(buffer);
			
			cubemap.SetPixels(colors, (CubemapFace)face);
		}
		
		cubemap.Apply();
		currentTex = cubemap;
		currentTheme = theme;
		
		skyMaterial.SetTexture("_Tex", currentTex);
		asyncLoadInProgress = false;

		if (onLoaded != null) {
			onLoaded();
		}
	}
	
	static void FlipFace(Color[] colors, int faceSize) {
		for (int i = 0; i < faceSize/2; i++) {
			int j = faceSize - 1 - i;
			for (int k = 0; k < faceSize; k++) {
				Color temp = colors[k + i*faceSize];
				colors[k + i*faceSize] = colors[k+j*faceSize];
				colors[k + j*faceSize] = temp;
			}
		}
	}

	void Render() {
		camera.gameObject.SetActive(true);
		Cubemap skyTexture = currentTex != null ? currentTex : new Cubemap(faceSize, TextureFormat.RGB24, false);
		// On failure, currentTex and skyMaterial are both set to null rather than left pointing at
		// a sky that was not drawn.
		if (camera.RenderToCubemap(skyTexture)) {
			currentTex = skyTexture;
			currentTheme = ThemeInfo.currentIndex;
		} else {
			currentTex = null;
		}
		
		if (currentTex != null) {
			if (skyMaterial == null) {
				skyMaterial = new Material(Shader.Find("Custom/Skybox"));
				skyMaterial.name = "NewSky";
			}
			
			skyMaterial.SetTexture("_Tex", currentTex);
		} else {
			skyMaterial = null;
		}
			
		camera.gameObject.SetActive(false);
		
		rendered = true;
	}

	void Update()
    {
		if (rendered) return;
		
		Render();
		
		if (proceedToGame) {
			UnityEngine.SceneManagement.SceneManager.LoadScene("Main");
		}
    }
}
