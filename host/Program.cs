// The start: does the part of Unity's player and no more. It builds what scene 0 holds (the Splash object with
// its AudioSource child, and the EventSystem with the game's input module that every UI scene holds, again in each
// scene loaded), steps the player loop, fires the splash animation's event as the animator would when the animation
// ends, stops after a bounded number of frames, prints what is alive and quits as the player does (OnApplicationQuit,
// then every object destroyed), which is when the game writes what it keeps.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    public const int SplashAnimationFrames = 120;   // the splash animation's length at 60 frames a second

    // Runs the game from scene 0 for the given number of frames; returns the Global object.
    public static GameObject Run(int frames)
    {
        BuildEventSystem();
        SceneManager.sceneLoaded += (scene, mode) => BuildEventSystem();
        var splash = new GameObject("Splash");
        splash.SetActive(false);
        new GameObject("SplashSound", typeof(AudioSource)).transform.SetParent(splash.transform);
        splash.AddComponent<Splash>();
        splash.SetActive(true);

        for (int frame = 1; frame <= frames; frame++)
        {
            EngineLoop.Step();
            if (frame == SplashAnimationFrames && splash) splash.SendMessage("LoadNextScene");
        }
        return GameObject.Find("Global");
    }

    static void BuildEventSystem()
    {
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem), typeof(DraranorStandaloneInputModule));
    }

    static void Print(Transform t, string indent)
    {
        string components = string.Join(", ", t.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name));
        Console.WriteLine(indent + t.name + (components.Length > 0 ? " [" + components + "]" : ""));
        foreach (Transform child in t) Print(child, indent + "  ");
    }

    public static int Main(string[] args)
    {
        int frames = 300;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data") Application.DataRoot = Path.GetFullPath(args[++i]);
            else if (args[i] == "--frames") frames = int.Parse(args[++i]);
            else AndroidDevice.IntentData = args[i];
        }
        Console.WriteLine("Device folder: " + Application.DataRoot);

        GameObject global = Run(frames);

        Console.WriteLine();
        Console.WriteLine("After " + Time.frameCount + " frames, scene " + SceneManager.GetActiveScene().buildIndex + " (" + SceneManager.GetActiveScene().name + "):");
        foreach (GameObject root in GameObject.FindObjectsOfType<Transform>().Select(t => t.root.gameObject).Distinct())
            Print(root.transform, "  ");
        Console.WriteLine("Logged: " + UnityEngine.Debug.Logged.Count + " lines");
        Console.WriteLine("Save game: " + (GameData.IsNewSaveGame() ? "new" : "loaded") + "; missions " + (GameServices.Stats != null ? "ready" : "missing"));

        bool started = global != null;
        EngineLoop.Quit();
        Console.WriteLine("Saved on the device:");
        foreach (string file in Directory.GetFiles(Application.DataRoot, "*", SearchOption.AllDirectories).OrderBy(f => f))
            Console.WriteLine("  " + Path.GetRelativePath(Application.DataRoot, file));
        return started ? 0 : 1;
    }
}
