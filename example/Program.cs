// The start: a console program that does Unity's part on the stand-in in stubs/. It builds the
// objects of the two scenes as their scene files would, loads "home", runs frames, turns typed
// commands into button clicks and touches, and shows the scene as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Start();
        Console.WriteLine(Show());
        string line;
        // Reading stops at end of input or at a line that trims to quit; every other line, blank
        // ones too, goes to Command.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine(Command(line));
        }
    }

    public static void Start()
    {
        // Start runs again for each test, so it first drops every object, kept ones too, and every
        // coroutine left from the previous run.
        Host.Clear();
        // LoadScene looks builders up by name in this table and runs one after removing the old
        // scene's objects.
        Host.scenes["home"] = Home;
        Host.scenes["game"] = Game;
        SceneManager.LoadScene("home");
    }

    // An object as a scene file holds it: its components and inspector values are set before Awake.
    static GameObject Inactive(string name)
    {
        GameObject g = new GameObject(name);
        g.SetActive(false);
        return g;
    }

    static void Home()
    {
        GameObject settings = Inactive("GameSettings");
        GameSettings gs = settings.AddComponent<GameSettings>();
        // There are four difficulty steps: the menu test expects 6, 10, 15 and 20 nodes and, in
        // weighted mode, weights 2 to 5 from easy up to crazy.
        gs.NODES = new int[] { 6, 10, 15, 20 };
        gs.WEIGHTS = new int[] { 2, 3, 4, 5 };
        settings.SetActive(true);

        GameObject audio = Inactive("AudioManager");
        audio.AddComponent<AudioSource>();
        AudioManager am = audio.AddComponent<AudioManager>();
        am.click = new AudioClip { name = "click" };
        // The stub audio source writes a clip's name as a line of output, so these names are what
        // the tests count.
        am.coins = new AudioClip[] { new AudioClip { name = "coin1" }, new AudioClip { name = "coin2" }, new AudioClip { name = "coin3" } };
        audio.SetActive(true);
    }

    static void Game()
    {
        // The node prefab is never activated, and FindObjectsOfType skips inactive objects, so
        // Node, Show and the tests see only the active copies made from it.
        GameObject node = Inactive("node");
        node.AddComponent<SpriteRenderer>();
        node.AddComponent<CircleCollider2D>().radius = 0.06f;
        node_controller nc = node.AddComponent<node_controller>();
        nc.text = node.AddComponent<Text>();
        // The line and coin templates also stay inactive and out of every search and count.
        nc.line = Inactive("line");
        nc.line.AddComponent<LineRenderer>();
        nc.transaction = Inactive("transaction");
        nc.transaction.AddComponent<transaction_controller>();

        GameObject controller = Inactive("game_controller");
        game_controller gc = controller.AddComponent<game_controller>();
        gc.node_prefab = node;
        // These UI objects are active and have no behaviours; Show reads their text, undoCount's
        // enabled flag and the activeSelf of banner and ingameMenu.
        gc.undoCount = new GameObject("undoCount").AddComponent<Text>();
        gc.ui_score = new GameObject("ui_score").AddComponent<Text>();
        gc.endgametext = new GameObject("endgametext").AddComponent<Text>();
        gc.banner = new GameObject("banner");
        gc.ingameMenu = new GameObject("ingameMenu");
        controller.SetActive(true);
    }

    public static void Run(int frames)
    {
        // Each frame moves Time.time on by the stub's fixed 0.02 s, so 25 frames are half a
        // second.
        for (int i = 0; i < frames; i++)
        {
            Host.Frame();
        }
    }

    // A touch at p: Began, then held for frames - 1 frames, then Ended.
    public static void Touch(Vector2 p, int frames)
    {
        // With frames 1, no Stationary frame comes between Began and Ended.
        for (int i = 0; i <= frames; i++)
        {
            Host.Frame(new Touch { position = p, phase = i == 0 ? TouchPhase.Began : i == frames ? TouchPhase.Ended : TouchPhase.Stationary });
        }
    }

    public static node_controller Node(int id)
    {
        return UnityEngine.Object.FindObjectsOfType<node_controller>().FirstOrDefault(n => n.node_id == id);
    }

    public static string Command(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        GameSettings gs = GameSettings.GlobalGameSettings;
        game_controller game = UnityEngine.Object.FindObjectsOfType<game_controller>().FirstOrDefault();
        // With no game_controller the home scene is loaded and only the menu buttons exist; play
        // is a button in both scenes.
        Dictionary<string, Action> buttons = game == null
            ? new Dictionary<string, Action> { ["harder"] = gs.IncreaseDifficulty, ["easier"] = gs.DecreaseDifficulty, ["next"] = gs.NextGameMode, ["prev"] = gs.PrevGameMode, ["play"] = gs.LoadGame }
            : new Dictionary<string, Action> { ["undo"] = game.Undo, ["restart"] = game.ResetLevel, ["new"] = game.Reset, ["pause"] = game.toggleIngameMenu, ["menu"] = game.LoadMenu, ["play"] = game.LoadGame };
        // A blank line runs no frames and only shows the scene.
        if (w.Length == 0)
        {
            return Show();
        }
        if (buttons.TryGetValue(w[0], out Action button))
        {
            button();
        }
        else if (game != null && (w[0] == "tap" || w[0] == "hold") && Target(w, out Vector2 p))
        {
            // A hold spans 16 frames (Began, 14 Stationary, Ended) and a tap spans 2 (Began, then
            // Ended).
            Touch(p, w[0] == "hold" ? 15 : 1);
        }
        else
        {
            // No frames run for an unknown word or target, so the scene stays as it was.
            return "unknown command or node: " + line;
        }
        // Half a simulated second lets what the click or touch began run before the scene is
        // shown.
        Run(25);
        return Show();
    }

    static bool Target(string[] w, out Vector2 p)
    {
        p = Vector2.zero;
        // Three words are read as world coordinates; two are read as a node id, and the target is
        // that node's position.
        if (w.Length == 3 && float.TryParse(w[1], out float x) && float.TryParse(w[2], out float y))
        {
            p = new Vector2(x, y);
            return true;
        }
        node_controller node = w.Length == 2 && int.TryParse(w[1], out int id) ? Node(id) : null;
        if (node != null)
        {
            p = node.transform.position;
        }
        return node != null;
    }

    public static string Show()
    {
        GameSettings gs = GameSettings.GlobalGameSettings;
        game_controller game = UnityEngine.Object.FindObjectsOfType<game_controller>().FirstOrDefault();
        if (game == null)
        {
            return "home: mode " + gs.Mode2Str() + ", difficulty " + gs.Diff2Str();
        }
        StringBuilder s = new StringBuilder("moves " + game.ui_score.text);
        // The undo count appears only while its Text is enabled, the end text only while the
        // banner is active, and paused only while the in-game menu is active.
        s.Append(game.undoCount.enabled ? ", " + game.undoCount.text : "");
        s.Append(game.banner.activeSelf ? "\n" + game.endgametext.text : "");
        s.Append(game.ingameMenu.activeSelf ? "\npaused" : "");
        s.Append("\ngenus " + gs.genus);
        foreach (node_controller n in UnityEngine.Object.FindObjectsOfType<node_controller>().OrderBy(n => n.node_id))
        {
            // A node whose sprite has any red is shown red, all others black.
            string colour = n.GetComponent<SpriteRenderer>().color.r > 0 ? "red" : "black";
            s.AppendFormat("\nnode {0}: {1} coins ({2}) at ({3:0.0}, {4:0.0}), neighbours {5}", n.node_id, n.text.text, colour,
                n.transform.position.x, n.transform.position.y, string.Join(" ", n.connectedNodeIDS()));
        }
        // Inactive templates are not counted, since FindObjectsOfType skips them.
        s.Append("\nlines " + UnityEngine.Object.FindObjectsOfType<LineRenderer>().Length);
        s.Append(", flying coins " + UnityEngine.Object.FindObjectsOfType<transaction_controller>().Length);
        return s.ToString();
    }
}
