using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world in static state, as Unity's player does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh player for each test: no objects, the clock at zero, an empty device folder.
public abstract class GameTest : IDisposable
{
    protected readonly string deviceFolder = Path.Combine(Path.GetTempPath(), "fb-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        EngineLoop.Reset();
        Application.DataRoot = deviceFolder;
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(deviceFolder, true); } catch (IOException) { }
    }
}
