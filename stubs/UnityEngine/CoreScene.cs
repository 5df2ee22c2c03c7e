// Stand-in for the Unity engine (UnityEngine.SceneManagement): SceneManager, Scene, LoadSceneMode. Written from
// the callers in src/. Loading a scene drops what is not DontDestroyOnLoad and raises sceneLoaded; scene contents
// are not written (the host builds what a scene holds, on sceneLoaded).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
        public bool isLoaded { get { return buildIndex >= 0 && SceneManager.GetActiveScene().buildIndex == buildIndex; } }
        internal static Scene DontDestroyScene { get { return new Scene { buildIndex = -1, name = "DontDestroyOnLoad" }; } }
        public static bool operator ==(Scene a, Scene b) { return a.buildIndex == b.buildIndex && a.name == b.name; }
        public static bool operator !=(Scene a, Scene b) { return !(a == b); }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return buildIndex; }
    }

    public static class SceneManager
    {
        // The build's scene list, by index (Unity's build settings).
        public static readonly List<string> BuildScenes = new List<string> { "Splash", "Main", "Skybox", "Vehicles", "Costumes" };
        static Scene active = new Scene { buildIndex = 0, name = "Splash" };
        static readonly List<KeyValuePair<AsyncOperation, Scene>> pending = new List<KeyValuePair<AsyncOperation, Scene>>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return active; }

        static Scene ByIndex(int index) { return new Scene { buildIndex = index, name = index < BuildScenes.Count ? BuildScenes[index] : "Scene" + index }; }
        static Scene ByName(string name)
        {
            int index = BuildScenes.IndexOf(name);
            if (index < 0) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            return ByIndex(index);
        }

        // As in Unity, a scene load takes place at the end of the frame.
        public static void LoadScene(int sceneBuildIndex) { LoadAsync(ByIndex(sceneBuildIndex)); }
        public static void LoadScene(string sceneName) { LoadAsync(ByName(sceneName)); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadAsync(ByIndex(sceneBuildIndex)); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadAsync(ByName(sceneName)); }
        static AsyncOperation LoadAsync(Scene scene)
        {
            var op = new AsyncOperation();
            pending.Add(new KeyValuePair<AsyncOperation, Scene>(op, scene));
            return op;
        }

        // Called by the player loop at the end of each frame: a load completes once its activation is allowed.
        internal static void Update()
        {
            foreach (var p in pending.ToArray())
                if (p.Key.allowSceneActivation)
                {
                    pending.Remove(p);
                    Load(p.Value, LoadSceneMode.Single);
                    p.Key.SetDone();
                }
        }

        static void Load(Scene scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in GameObject.Roots.ToArray())
                    if (root.scene.buildIndex != -1) Object.DestroyNow(root);
                active = scene;
                EngineLoop.levelLoadTime = Time.time;
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void ResetScenes()
        {
            active = ByIndex(0);
            pending.Clear();
            sceneLoaded = null;
        }
    }
}
