using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world in static state, as Unity's player does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh player for each test: no objects, the clock at zero, an empty device folder.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// A new GUID folder for each test instance, so no test reads another's saves.
    /// </summary>
    protected readonly string deviceFolder = Path.Combine(Path.GetTempPath(), "fb-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;   // the test device speaks English, whatever this machine speaks
        EngineLoop.Reset();
        Application.DataRoot = deviceFolder;
        DropStaleHandlers();
    }

    // Handlers that destroyed objects left on the game's static events are dropped, as a fresh player has none: the
    // managers on the Global object subscribe for the life of the process, which here ends with every test.
    static void DropStaleHandlers()
    {
        foreach (Type type in typeof(GameManager).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Readonly fields are skipped because they cannot be reassigned.
                if (!typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsInitOnly || !(f.GetValue(null) is Delegate d)) continue;
                // Handlers whose target is not a component are kept. So are those whose component
                // is still alive: Unity's == makes a destroyed component equal null.
                f.SetValue(null, Delegate.Combine(d.GetInvocationList().Where(h => !(h.Target is Component c) || (c != null && c.gameObject != null)).ToArray()));
            }
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        // A folder already gone or still in use is left behind, and the test's result stands.
        try { Directory.Delete(deviceFolder, true); } catch (IOException) { }
    }
}
