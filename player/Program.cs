// The player: the host's part that Unity's player would be. It points the engine stand-in at the project's
// data, starts the stand-in game server (or takes an address), puts ApplicationMain on the first scene, runs
// frames in game time and takes commands from standard input:
//   wait <seconds> | tap <x> <y> | drag <x1> <y1> <x2> <y2> [seconds] | key <name> [shift]
//   | send <object path> <method> [argument] | show <object path> | quit
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string root = GameServer.Server.FindProjectRoot(Directory.GetCurrentDirectory());
        string server = null;
        string scene = null;
        // A new device by default: the stand-in server keeps its users in memory, so the saved login of an
        // earlier run is only good against the same server (--server with --data).
        string data = Path.Combine(Path.GetTempPath(), "player-" + Path.GetRandomFileName());
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--server") server = args[i + 1];
            else if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--scene") scene = args[i + 1];
        }
        if (server == null)
        {
            GameServer.Server started = GameServer.Server.Start(0, root);
            started.SetStatus(args);
            server = started.Url;
        }
        Environment.SetEnvironmentVariable("GAME_SERVER_STATUS_URL", server + "status/");

        if (scene != null) BootScene(root, data, scene);
        else Boot(root, data);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Run(line.Trim()))
            {
                break;
            }
        }
        return 0;
    }

    /// <summary>Starts the game as the Unity player does: the first scene holds ApplicationMain.</summary>
    public static void Boot(string root, string persistentDataPath)
    {
        Host.Reset(Path.Combine(root, "src", "Resources"), Path.Combine(root, "src", "StreamingAssets"), persistentDataPath);
        Scenes.Supply();
        Scenes.Splash(new GameObject("ApplicationMain").AddComponent<ApplicationMain>());
        Host.Step();
    }

    /// <summary>
    /// Starts on another scene, as Unity's editor plays the scene open in it (--scene StageEditor: the stage
    /// editor, whose scene boots itself).
    /// </summary>
    public static void BootScene(string root, string persistentDataPath, string scene)
    {
        Host.Reset(Path.Combine(root, "src", "Resources"), Path.Combine(root, "src", "StreamingAssets"), persistentDataPath);
        Scenes.Supply();
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        Host.Step();
    }

    /// <summary>Runs one command; false on quit.</summary>
    public static bool Run(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return true;
        }
        switch (words[0])
        {
            case "wait":
                Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "tap":
                Host.Tap(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                Host.RunFrames(3);
                break;
            case "drag":
                // From x1 y1 to x2 y2, in 0.25 s unless the time is given.
                float[] drag = { 0f, 0f, 0f, 0f, 0.25f };
                for (int i = 1; i < words.Length && i <= drag.Length; i++)
                {
                    drag[i - 1] = float.Parse(words[i], CultureInfo.InvariantCulture);
                }
                Host.RunFrames(Host.Drag(drag[0], drag[1], drag[2], drag[3], drag[4]) + 1);
                break;
            case "key":
                // A key the code reads (Escape, Tab, W, A, S, D, F), down for a frame, Shift held with it when asked.
                Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true), words.Length > 2 && words[2] == "shift");
                Host.RunFrames(2);
                break;
            case "send":
                // Paths may hold spaces ("UI Root/..."): the longest leading words that name an object are the path.
                for (int n = words.Length - 2; n >= 1; n--)
                {
                    GameObject target = Host.Find(string.Join(" ", words, 1, n));
                    if (target != null)
                    {
                        if (words.Length > n + 2) target.SendMessage(words[n + 1], string.Join(" ", words, n + 2, words.Length - n - 2));
                        else target.SendMessage(words[n + 1]);
                        Host.RunFrames(1);
                        return !Host.QuitRequested;
                    }
                }
                Console.WriteLine("no object in: " + line);
                break;
            case "show":
                string path = string.Join(" ", words, 1, words.Length - 1);
                GameObject shown = Host.Find(path);
                Console.Write(shown != null ? Show(shown.transform, 0) : "no object " + path + "\n");
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("commands: wait <seconds> | tap <x> <y> | drag <x1> <y1> <x2> <y2> [seconds] | key <name> [shift] | send <path> <method> [argument] | show <path> | quit");
                break;
        }
        return !Host.QuitRequested;
    }

    private static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();

    /// <summary>
    /// Runs frames for that much game time, never ahead of the wall clock: some of the game's waits count
    /// real time (BPUtillity.SleepEndEvent), as they may on a device, where a frame takes its time.
    /// </summary>
    public static void Wait(float seconds)
    {
        float end = Time.unscaledTime + seconds;
        while (Time.unscaledTime < end)
        {
            Host.Step();
            double ahead = Time.unscaledTime - s_clock.Elapsed.TotalSeconds;
            if (ahead > 0)
            {
                System.Threading.Thread.Sleep((int)(ahead * 1000));
            }
        }
    }

    /// <summary>The headless screen: the active objects under a transform, with the texts they show, the selected one marked.</summary>
    public static string Show(Transform transform, int depth)
    {
        if (!transform.gameObject.activeInHierarchy)
        {
            return string.Empty;
        }
        StringBuilder text = new StringBuilder(new string(' ', depth * 2) + transform.name);
        // The EventSystem's selection (the field Tab selects) is marked after its name.
        UnityEngine.EventSystems.EventSystem events = UnityEngine.EventSystems.EventSystem.current;
        if (events != null && events.currentSelectedGameObject == transform.gameObject)
        {
            text.Append(" *");
        }
        foreach (TMPro.TMP_Text label in transform.GetComponents<TMPro.TMP_Text>())
        {
            text.Append(" \"" + label.text + "\"");
        }
        foreach (UnityEngine.UI.Text label in transform.GetComponents<UnityEngine.UI.Text>())
        {
            text.Append(" \"" + label.text + "\"");
        }
        foreach (TMPro.TMP_InputField field in transform.GetComponents<TMPro.TMP_InputField>())
        {
            text.Append(" [" + field.text + "]");
        }
        foreach (SpriteRenderer renderer in transform.GetComponents<SpriteRenderer>())
        {
            if (renderer.sprite != null) text.Append(" <" + renderer.sprite.name + ">");
        }
        text.Append('\n');
        for (int i = 0; i < transform.childCount; i++)
        {
            text.Append(Show(transform.GetChild(i), depth + 1));
        }
        return text.ToString();
    }
}
