using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh player for each test: no objects, an empty data folder.</summary>
static class World
{
    public static void Reset()
    {
        EngineLoop.Reset();
        // The game's static events outlive the objects of the last test: they start without subscribers, as in a new process.
        foreach (System.Reflection.FieldInfo field in typeof(GameLoader).Assembly.GetTypes().SelectMany(t => t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsLiteral && !f.IsInitOnly && !f.FieldType.ContainsGenericParameters && !f.DeclaringType.ContainsGenericParameters))
        {
            field.SetValue(null, null);
        }
        GameStatus.DataSheetVersion = 0;
        Application.DataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        EvbeDor.EvbeDorUtilities.ResetDeviceTypeKey();
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.Step();
    }

    /// <summary>Runs frames until the condition holds, giving the background downloads time; fails after thirty seconds.</summary>
    public static void RunUntil(Func<bool> done)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(30);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            EngineLoop.Step();
            System.Threading.Thread.Sleep(2);
        }
    }

    /// <summary>A game server stand-in serving a copy of its files, which the client is pointed at.</summary>
    public static GameServer StartServer(out string files)
    {
        files = Path.Combine(Application.DataFolder, "server-files");
        CopyFolder(Path.Combine(AppContext.BaseDirectory, "GameServerFiles"), files);
        GameServer server = new GameServer(files, Path.Combine(Application.DataFolder, "server-state"));
        server.Start();
        EvbeDor.EvbeDorConstants.ServerUrl = server.BaseUrl;
        return server;
    }

    static void CopyFolder(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }

    /// <summary>Boots the game as host/ does.</summary>
    public static GameLoader Boot()
    {
        Reset();
        return Start();
    }

    /// <summary>Starts the game in the current data folder.</summary>
    public static GameLoader Start()
    {
        return new GameObject("GameLoader").AddComponent<GameLoader>();
    }

    /// <summary>Quits the game, which saves, and starts it again in the same data folder.</summary>
    public static void Restart()
    {
        EngineLoop.Quit();
        string data = Application.DataFolder;
        Reset();
        Application.DataFolder = data;
        Start();
    }

    /// <summary>Taps an active object, as host/ does.</summary>
    public static void Tap(string name)
    {
        GameObject target = GameObject.Find(name);
        Assert.True(target != null, "nothing to tap named " + name);
        target.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
    }
}
