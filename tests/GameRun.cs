using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BPProtocol;
using PelbeLor.Library;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the game as the player does: one stand-in server for the test run, a new device (data folder) per boot.
/// </summary>
public static class GameRun
{
    /// <summary>The day's event popup, which opens over the map.</summary>
    public const string EventPopup = "UI Root/CanvasPopUp/UIEventPopup";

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

    /// <summary>
    /// Runs frames no faster than the wall clock until the condition holds: some of the game's waits count real
    /// time (BPUtillity.SleepEndEvent), as they may on a device, where a frame takes its time.
    /// </summary>
    public static bool RunPaced(Func<bool> condition, float seconds = 10f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        int frames = 0;
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            if (condition())
            {
                return true;
            }
            if (frames * Host.FrameTime > clock.Elapsed.TotalSeconds)
            {
                System.Threading.Thread.Sleep(1);
                continue;
            }
            Host.Step();
            frames++;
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

    /// <summary>A new device's first login (or a device whose user cleared no stage): the tutorial stage's game scene.</summary>
    public static string BootToGame(string device = null)
    {
        device = BootToLoginScreen(device);
        Send("UI Root/Canvas/UILogin", "OnClickLogin");
        Assert.True(RunUntil(() => InScene(SceneType.kGame), 30f));
        return device;
    }

    /// <summary>Reports a play of a normal stage as the game does at its end, and runs until the server answered.</summary>
    public static void ReportStage(int stage, int score = 100000, bool isClear = true, int skillUseCount = 0)
    {
        bool done = false;
        TMonoSingleton<BPNetworkManager>.Instance.SendStageClear(stage, score, 10, 5, skillUseCount, isClear, new List<ItemInfo>(), PlayType.StageTypeNormal, () => done = true);
        Assert.True(RunUntil(() => done, 10f));
    }

    /// <summary>
    /// The map: a new device's user who cleared the first stages with three stars; setup may change the server's
    /// record of the user; then a second boot of the device and the login. The day's event popup opens over the
    /// map and is closed as a player does. Returns the device.
    /// </summary>
    public static string BootToMap(int clearedStages = 1, Action<GameServer.UserRecord> setup = null)
    {
        string device = BootToLoginScreen();
        for (int stage = 1; stage <= clearedStages; stage++)
        {
            ReportStage(stage);
        }
        if (setup != null)
        {
            setup(Record());
        }
        BootToLoginScreen(device);
        Send("UI Root/Canvas/UILogin", "OnClickLogin");
        Assert.True(RunUntil(() => InScene(SceneType.kMain), 30f));
        GameObject events = Host.Find(EventPopup);
        Assert.True(RunUntil(() => events.activeSelf, 5f));
        Send(EventPopup, "OnClickCancel");
        Assert.True(RunUntil(() => !TMonoSingleton<UIManager>.Instance.IsPopupOpened(), 5f));
        Host.RunSeconds(1f);
        return device;
    }

    /// <summary>
    /// The goal popup of a stage opens, a tap closes it, the stage runs until that state and the popups' dim, which
    /// takes taps, is gone.
    /// </summary>
    public static void StartStage(GameState state)
    {
        GameObject goal = Host.Find("UI Root/CanvasPopUp/UIStartGoalPopUp");
        Assert.True(RunPaced(() => goal.activeInHierarchy));
        Send("UI Root/CanvasPopUp/UIStartGoalPopUp", "OnClickScreen");
        GameObject dim = Host.Find("UI Root/CanvasPopUp/PopUpTouchDisableBackground");
        Assert.True(RunPaced(() => GameManager.Instance.GameState == state && !dim.activeSelf));
    }

    /// <summary>
    /// A new device's first login, through the tutorial stage's goal popup and its tap on a spotlit tile, to free
    /// play. The board's colours are random: when the spotlit group alone meets the stage's goal, a new device
    /// starts again.
    /// </summary>
    public static string PlayTutorialStage()
    {
        while (true)
        {
            string device = BootToGame();
            StartStage(GameState.Tutorial);
            Host.RunSeconds(4f);
            GameManager game = GameManager.Instance;
            Tile tile = game.m_tileBoard.GetTileAt(0, 0);
            game.m_tileBoard.FindMatchTiles();
            int group = game.m_tileBoard.MatchedList.Find(g => g.Contains(tile)).Count;
            int goal;
            if (game.m_clearConditionChecker.m_clearCondition.m_clearConditionDictionary.TryGetValue(ProtoBufClientData.ClearCondition.GetKey((int)tile.m_kind, (int)tile.m_colorInfo), out goal) && group >= goal)
            {
                continue;
            }
            Tap(tile.m_linkedGameObject.transform);
            Assert.True(RunUntil(() => game.GameState == GameState.Playing && game.Inputable, 30f));
            Host.RunSeconds(1f);
            return device;
        }
    }

    /// <summary>A touch on the screen where the object shows.</summary>
    public static void Tap(Transform target)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(target.position);
        Host.Tap(screen.x, screen.y);
        Host.RunFrames(3);
    }

    /// <summary>The text a label shows.</summary>
    public static string Text(string path)
    {
        return Host.Find(path).GetComponent<TMPro.TMP_Text>().text;
    }

    /// <summary>A string of the string bag in the current language.</summary>
    public static string Localized(string key)
    {
        return TMonoSingleton<LogicDataManager>.Instance.StringBagStorage.GetString(key);
    }

    /// <summary>The server's record of the user logged in.</summary>
    public static GameServer.UserRecord Record()
    {
        return Server.UserByUid(ClientDataManager.Instance.UserUID);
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
