using System;
using System.IO;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Runs the game as the player does: one stand-in server for the test run, a new device (data folder) per boot.
/// </summary>
public static class GameRun
{
    private static GameServer.Server s_server;

    public static string Root
    {
        get { return GameServer.Server.FindProjectRoot(AppContext.BaseDirectory); }
    }

    public static GameServer.Server Server
    {
        get
        {
            if (s_server == null)
            {
                s_server = GameServer.Server.Start(0, Root);
                Environment.SetEnvironmentVariable("GAME_SERVER_STATUS_URL", s_server.Url + "status/");
            }
            return s_server;
        }
    }

    public static string NewDevice()
    {
        return Path.Combine(Path.GetTempPath(), "game-test-" + Path.GetRandomFileName());
    }

    /// <summary>Starts the program on a device (a new one by default) and returns the device's data folder.</summary>
    public static string Boot(string device = null)
    {
        GameServer.Server server = Server;
        device = device ?? NewDevice();
        // A boot is a new process: the game's plain static cache (ClientDataManager) starts empty and reads
        // the device's PlayerPrefs again, as it does on the player's start.
        typeof(ClientDataManager).GetField("m_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        Program.Boot(Root, device);
        return device;
    }

    /// <summary>Runs frames until the condition holds, for at most that much game time.</summary>
    public static bool RunUntil(Func<bool> condition, float seconds = 60f)
    {
        for (int frame = 0; frame < seconds * 60f; frame++)
        {
            if (condition())
            {
                return true;
            }
            Host.Step();
        }
        return condition();
    }

    /// <summary>Boots to the login screen: status read, bundles checked, data loaded, guest joined and logged in.</summary>
    public static string BootToLoginScreen(string device = null)
    {
        device = Boot(device);
        RunUntil(() => InScene(SceneType.kLogin) && TMonoSingleton<BPNetworkManager>.Instance.IsLoggedIn);
        return device;
    }

    /// <summary>Sends what a scene's button wiring sends, then runs a frame.</summary>
    public static void Send(string path, string method, object argument = null)
    {
        GameObject target = Host.Find(path);
        if (target == null)
        {
            throw new InvalidOperationException("no object " + path);
        }
        target.SendMessage(method, argument);
        Host.Step();
    }

    public static bool InScene(SceneType scene)
    {
        SceneManager manager = TMonoSingleton<SceneManager>.Instance;
        return manager != null && manager.CurrentScene == scene && manager.IsSceneLoadedCompletly;
    }
}
