/*
 * Runs the host from scene 0 past the splash animation, then checks that the returned object
 * carries each listed manager, that the main scene (build index 1) is active with the splash gone
 * and the save loaded, and that quitting the engine loop writes the missions file.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J1: the start as the host runs it, from scene 0 to the main scene.
public class StartTests : GameTest
{
    [Fact]
    public void StartCreatesTheGlobalManagersRequestsTheMainSceneAndSavesOnQuit()
    {
        GameObject global = Host.Run(Host.SplashAnimationFrames + 30);

        // Managers are matched by type name only, so a component with that class name in any
        // namespace counts.
        string[] managers = global.GetComponents<Component>().Select(c => c.GetType().Name).ToArray();
        foreach (string name in new[] { "BrakesGlobal", "GameCenter_GPGSManager", "Gamepad", "InputManager", "DraranorCompass", "BrakesReplayManager", "StoreManager" })
            Assert.Contains(name, managers);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Null(GameObject.Find("Splash"));
        Assert.True(GameData.IsLoaded());

        EngineLoop.Quit();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "user-missions.dat")));
    }
}
