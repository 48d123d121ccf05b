// host/: does Unity's part for the game in a console, and no more. It creates the object that carries GameLoader,
// steps frames in real time, and reads commands from standard input:
//   frames N    run N frames
//   tap NAME    send a tap to the active object of that name, as NGUI's camera does (press, release, click); a tap
//               on an object under the tutorial's blocker reaches nothing
//   drag NAME DX DY   send a drag of that delta to the object
//   look        print the objects that can be tapped and the text of the labels on screen
//   quit        send OnApplicationQuit and leave (also at the end of the input)
// It also starts the game server's stand-in on 127.0.0.1 and points the game at it.
// Options: --data DIR sets the folder of the player's data (default: the GAME_DATA_DIR variable, else ./gamedata);
// --server-files DIR the folder whose files the server serves (default: the copy beside the build); --server-state DIR
// the folder where the server keeps its accounts (default: GameServer in the data folder, beside the player's data).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        int data = Array.IndexOf(args, "--data");
        if (data >= 0 && data + 1 < args.Length) Application.DataFolder = args[data + 1];
        int files = Array.IndexOf(args, "--server-files");
        int state = Array.IndexOf(args, "--server-state");
        using var server = new GameServer(files >= 0 && files + 1 < args.Length ? args[files + 1] : Path.Combine(AppContext.BaseDirectory, "GameServerFiles"),
            state >= 0 && state + 1 < args.Length ? args[state + 1] : Path.Combine(Application.DataFolder, "GameServer"));
        server.Start();
        EvbeDor.EvbeDorConstants.ServerUrl = server.BaseUrl;
        Console.WriteLine("game server at " + server.BaseUrl);

        new GameObject("GameLoader").AddComponent<GameLoader>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            string argument = words.Length > 1 ? words[1].Trim() : "";
            if (command == "quit") break;
            else if (command == "frames" && int.TryParse(argument, out int count)) Frames(count);
            else if (command == "tap") Tap(argument);
            else if (command == "drag") Drag(argument);
            else if (command == "look") Look();
            else if (command != "") Console.WriteLine("commands: frames N | tap NAME | drag NAME DX DY | look | quit");
        }
        EngineLoop.Quit();
        return 0;
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.Step();
            Thread.Sleep(TimeSpan.FromSeconds(EngineLoop.FrameTime));
        }
    }

    // An object can be tapped when it is active and carries an enabled collider, as NGUI's camera requires.
    static GameObject[] Tappable()
    {
        return UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.enabled).Select(c => c.gameObject).Distinct().ToArray();
    }

    // While the tutorial's blocker is up, NGUI's camera hits it first, save over the arrow's target and the popups.
    static bool Reaches(GameObject go)
    {
        return EvbeDor.Service.Get<PopupService>()?.IsOverBlocking(go) != false;
    }

    static GameObject Target(string name)
    {
        GameObject[] named = UICamera.AcceptsInput ? Tappable().Where(go => go.name == name).ToArray() : new GameObject[0];
        GameObject target = named.FirstOrDefault(Reaches);
        if (target == null) Console.WriteLine(!UICamera.AcceptsInput ? "touch is off" : named.Length > 0 ? name + " is under the tutorial's blocker: the tap reaches nothing" : "nothing to tap named " + name);
        return target;
    }

    static void Tap(string name)
    {
        GameObject target = Target(name);
        if (target == null) return;
        target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        target.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
    }

    static void Drag(string argument)
    {
        string[] words = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        GameObject target = words.Length == 3 ? Target(words[0]) : null;
        if (target != null) target.SendMessage("OnDrag", new Vector2(float.Parse(words[1]), float.Parse(words[2])), SendMessageOptions.DontRequireReceiver);
    }

    static void Look()
    {
        Console.WriteLine("tap: " + string.Join(", ", Tappable().Where(Reaches).Select(go => go.name)));
        foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.enabled && l.text != ""))
            Console.WriteLine("text: " + label.text);
    }
}
