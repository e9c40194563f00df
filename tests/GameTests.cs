/*
 * Plays the game end to end through Program's commands and touches, checking Show's text, the
 * nodes' coins and the clip names the stub audio writes to standard output. The constructor gives
 * each test a fresh start: output goes to its own StringWriter, Random is seeded with 1, and
 * Program.Start clears every object and loads home. Helpers read the live nodes in id order, their
 * coins, the single game_controller and the move budget, and count the whole output lines that
 * match a clip name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scene is static, as in Unity: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    readonly StringWriter played = new StringWriter();

    public GameTests()
    {
        Console.SetOut(played);
        // Seeding before any level is built makes each test's levels repeat from run to run.
        UnityEngine.Random.InitState(1);
        Program.Start();
    }

    int Played(string clip)
    {
        // Trim drops the carriage return that Windows line ends leave after splitting on newline.
        return played.ToString().Split('\n').Count(l => l.Trim() == clip);
    }

    static node_controller[] Nodes()
    {
        // Tests index these arrays by node id, taking ids to run from 0 without gaps.
        return UnityEngine.Object.FindObjectsOfType<node_controller>().OrderBy(n => n.node_id).ToArray();
    }

    static int[] Coins()
    {
        return Nodes().Select(n => n.coin_count).ToArray();
    }

    static game_controller Game()
    {
        return UnityEngine.Object.FindObjectsOfType<game_controller>().Single();
    }

    static int Budget()
    {
        return Nodes().Length;
    }

    // Leaves the level one tap on node 0 from cleared.
    static void OneTapFromClear()
    {
        // Once every node is zeroed, a silent take by node 0 leaves it up and its neighbours down
        // by their edge weights, so one give from node 0, a tap, brings every node back to zero.
        foreach (node_controller n in Nodes())
        {
            n.setCoins(0);
        }
        Program.Node(0).getCoinsFromConnected(false);
    }

    [Fact]
    public void Menu_steps_within_its_bounds_configures_the_game_and_clicks()
    {
        // Each step lists the button, the text shown, then the node count, the maximum weight and
        // the undo count; pressing past either end of a list changes nothing, yet still clicks.
        GameSettings gs = GameSettings.GlobalGameSettings;
        (string, string, int, int, int)[] steps =
        {
            ("harder", "classic, difficulty medium", 10, 1, 2),
            ("harder", "classic, difficulty hard", 15, 1, 4),
            ("harder", "classic, difficulty crazy", 20, 1, 8),
            ("harder", "classic, difficulty crazy", 20, 1, 8),
            ("next", "weighted, difficulty crazy", 20, 5, 8),
            ("next", "weighted, difficulty crazy", 20, 5, 8),
            ("easier", "weighted, difficulty hard", 15, 4, 4),
            ("easier", "weighted, difficulty medium", 10, 3, 2),
            ("easier", "weighted, difficulty easy", 6, 2, 1),
            ("easier", "weighted, difficulty easy", 6, 2, 1),
            ("prev", "classic, difficulty easy", 6, 1, 1),
            ("prev", "classic, difficulty easy", 6, 1, 1),
        };
        foreach ((string command, string shown, int nodes, int weight, int undos) in steps)
        {
            Assert.Equal("home: mode " + shown, Program.Command(command));
            Assert.Equal((nodes, weight, undos), (gs.n_nodes, gs.max_weight, gs.max_undos));
        }
        Assert.Equal(steps.Length, Played("click"));
    }

    [Fact]
    public void Play_builds_one_connected_level_shuffled_into_debt_and_drawn_once()
    {
        Program.Command("next");
        // With this seed the first graph is disconnected, so the level is rebuilt: Reset clicks twice.
        UnityEngine.Random.InitState(5);
        string shown = Program.Command("play");
        Assert.Equal(3, Played("click"));
        node_controller[] nodes = Nodes();
        Assert.StartsWith("moves 0/" + nodes.Length + "\n", shown);
        Assert.All(nodes, n => Assert.True(Math.Abs(n.transform.position.x) <= 9 && Math.Abs(n.transform.position.y) <= 5));

        List<int> reached = new List<int> { 0 };
        // The list grows while the loop reads it, so the walk goes on until no new node turns up;
        // reaching every node means the graph is connected.
        for (int i = 0; i < reached.Count; i++)
        {
            reached.AddRange(nodes[reached[i]].connectedNodeIDS().Except(reached));
        }
        Assert.Equal(nodes.Length, reached.Distinct().Count());
        // The shuffle leaves some node in debt while the coin total stays zero.
        Assert.Contains(nodes, n => n.coin_count < 0);
        Assert.Equal(0, nodes.Sum(n => n.coin_count));

        // A silent give shows each edge's weight in its neighbour's coins.
        int weights = 0, ends = 0;
        foreach (node_controller n in nodes)
        {
            int[] before = Coins();
            n.giveCoinsToConnected(false);
            foreach (int id in n.connectedNodeIDS())
            {
                // In weighted easy each edge weighs 1 or 2; taking back at once restores the
                // shuffled coins before the next node is tried.
                Assert.InRange(nodes[id].coin_count - before[id], 1, 2);
                weights += nodes[id].coin_count - before[id];
            }
            n.getCoinsFromConnected(false);
            ends += n.connected_nodes.Count;
        }
        // weights counts each edge's weight from both ends, so half of it is the total weight: one
        // line per unit, two for an edge of weight 2.
        Assert.Equal(weights / 2, UnityEngine.Object.FindObjectsOfType<LineRenderer>().Length);
        // ends / 2 is the edge count, and genus is edges minus nodes plus one, so 6 nodes and 7
        // edges give 2.
        Assert.Equal(ends / 2 - nodes.Length + 1, GameSettings.GlobalGameSettings.genus);
    }

    [Fact]
    public void Tap_gives_each_neighbour_its_weight_and_empty_space_is_no_move()
    {
        Program.Command("next");
        Program.Command("play");
        node_controller a = Program.Node(0);
        int[] before = Coins();
        Program.Touch(a.transform.position, 1);
        // Right after the tap the coins are still flying; 25 more frames bring them all in.
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<transaction_controller>());
        Program.Run(25);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<transaction_controller>());
        Assert.Equal(1, Played("coin1") + Played("coin2") + Played("coin3"));
        int[] after = Coins();
        List<int> neighbours = a.connectedNodeIDS();
        // i starts at 1 to skip node 0, the one tapped; neighbours gain 1 or 2, and the rest gain
        // nothing.
        for (int i = 1; i < after.Length; i++)
        {
            Assert.InRange(after[i] - before[i], neighbours.Contains(i) ? 1 : 0, neighbours.Contains(i) ? 2 : 0);
        }
        Assert.Equal(before.Sum(), after.Sum());
        Assert.StartsWith("moves 1/", Program.Show());

        // A touch that hits no node's circle is not a move and changes no coins.
        Assert.StartsWith("moves 1/", Program.Command("tap 20 20"));
        Assert.Equal(after, Coins());
    }

    [Fact]
    public void Hold_takes_once_per_press_and_its_release_is_no_tap()
    {
        Program.Command("play");
        int[] start = Coins();
        // hold 0 keeps the touch down for 16 frames: node 0 gains and every neighbour loses.
        Assert.StartsWith("moves 1/", Program.Command("hold 0"));
        int[] once = Coins();
        Assert.True(once[0] > start[0]);
        Assert.All(Program.Node(0).connectedNodeIDS(), i => Assert.True(once[i] < start[i]));

        Program.Touch(Program.Node(0).transform.position, 40);
        Program.Run(25);
        Assert.StartsWith("moves 2/", Program.Show());
        // The second press takes the same amounts again, so a node that went from 3 to 5 now holds
        // 7; the release after 41 frames adds no tap.
        Assert.Equal(once.Zip(start, (o, s) => 2 * o - s), Coins());
    }

    [Fact]
    public void Undo_keeps_max_undos_moves_and_gives_them_back_to_the_budget()
    {
        // Medium means 10 nodes and 2 undos, as in the menu test.
        Program.Command("harder");
        Program.Command("play");
        int debtor = Nodes().First(n => n.coin_count < 0).node_id;
        List<int[]> states = new List<int[]> { Coins() };
        string shown = "";
        for (int i = 0; i < Budget(); i++)
        {
            shown = Program.Command("tap " + debtor);
            states.Add(Coins());
        }
        Assert.Contains("undo 2/2\nno moves left :(", shown);
        Assert.Contains("moves " + (Budget() - 1) + "/" + Budget() + ", undo 1/2\n", Program.Command("undo"));
        // states[k] holds the coins after k taps, so one undo brings back the state after Budget()
        // - 1 taps.
        Assert.Equal(states[Budget() - 1], Coins());
        Assert.False(Game().banner.activeSelf);
        Program.Command("undo");
        Program.Command("undo");
        // Of the two further undos only one takes effect, as two is the limit; the undo count is
        // then hidden.
        Assert.StartsWith("moves " + (Budget() - 2) + "/" + Budget() + "\n", Program.Show());
        Assert.Equal(states[Budget() - 2], Coins());
    }

    [Fact]
    public void Win_shows_debt_cleared_and_clears_the_undo_log()
    {
        Program.Command("play");
        Program.Command("tap 1");
        OneTapFromClear();
        Assert.StartsWith("moves 2/" + Budget() + "\ndebt cleared!", Program.Command("tap 0"));
        Assert.All(Coins(), c => Assert.Equal(0, c));
        // Undo after a win changes nothing, as the win empties the undo log.
        Program.Command("undo");
        Assert.All(Coins(), c => Assert.Equal(0, c));
    }

    [Fact]
    public void Lose_shows_no_moves_left_and_ignores_touches()
    {
        Program.Command("play");
        int debtor = Nodes().First(n => n.coin_count < 0).node_id;
        for (int i = 0; i < Budget(); i++)
        {
            Program.Command("tap " + debtor);
        }
        int[] lost = Coins();
        Assert.StartsWith("moves " + Budget() + "/" + Budget() + ", undo\nno moves left :(", Program.Command("tap " + debtor));
        Program.Command("hold " + debtor);
        Assert.Equal(lost, Coins());
    }

    [Fact]
    public void Restart_brings_back_the_shuffled_start()
    {
        Program.Command("play");
        int[] start = Coins();
        Program.Command("tap 0");
        Program.Command("hold 1");
        // Restart sets moves back to 0 and restores the coins as shuffled at play; play and
        // restart make the two clicks.
        Assert.StartsWith("moves 0/" + Budget() + "\n", Program.Command("restart"));
        Assert.Equal(start, Coins());
        Assert.Equal(2, Played("click"));
    }

    [Fact]
    public void New_builds_another_level()
    {
        Program.Command("play");
        Vector3[] before = Nodes().Select(n => n.transform.position).ToArray();
        Program.Command("new");
        Assert.NotEqual(before, Nodes().Select(n => n.transform.position).ToArray());
        Assert.Equal(2, Played("click"));
    }

    [Fact]
    public void Pause_ignores_touches_and_hides_the_banner_until_closed()
    {
        Program.Command("play");
        int[] start = Coins();
        Assert.Contains("\npaused", Program.Command("pause"));
        Assert.StartsWith("moves 0/", Program.Command("tap 0"));
        Assert.Equal(start, Coins());
        Program.Command("pause");
        OneTapFromClear();
        Program.Command("tap 0");
        // Opening the menu over a won level hides the banner; closing it shows the banner again.
        Assert.DoesNotContain("debt cleared!", Program.Command("pause"));
        Assert.Contains("debt cleared!", Program.Command("pause"));
    }

    [Fact]
    public void Settings_and_sound_live_on_from_the_game_to_the_menu_and_back()
    {
        GameSettings settings = GameSettings.GlobalGameSettings;
        AudioManager audio = AudioManager.Instance;
        Program.Command("harder");
        Program.Command("next");
        Program.Command("play");
        Assert.Equal("home: mode weighted, difficulty medium", Program.Command("menu"));
        // GameSettings and AudioManager survive both scene loads as the same single objects; the
        // 10 nodes follow from medium.
        Assert.Same(settings, UnityEngine.Object.FindObjectsOfType<GameSettings>().Single());
        Assert.Same(audio, UnityEngine.Object.FindObjectsOfType<AudioManager>().Single());
        Assert.StartsWith("moves 0/10\n", Program.Command("play"));
        Assert.Equal(5, Played("click"));
    }

    [Fact]
    public void Public_calls_DrawNodes_SpawnLevel_and_PointInBounds()
    {
        GameSettings.GlobalGameSettings.LoadGame();
        Game().DrawNodes();
        // Calling LoadGame directly plays no click, and DrawNodes before any frame prints nothing.
        Assert.Equal("", played.ToString());
        Program.Run(25);
        Game().DrawNodes();
        string[] printed = played.ToString().Split('\n').Where(l => l.Contains('_')).ToArray();
        // After the frames DrawNodes prints one line with an underscore per edge, so genus + nodes
        // - 1 lines; no pair of ids comes twice, in either order.
        Assert.Equal(GameSettings.GlobalGameSettings.genus + Budget() - 1, printed.Length);
        Assert.Equal(printed.Length, printed.Select(e => string.Join("_", e.Trim().Split('_').OrderBy(id => id))).Distinct().Count());

        HashSet<node_controller> level = new HashSet<node_controller>(Nodes());
        Game().SpawnLevel(180);
        Vector3[] spawned = Nodes().Where(n => !level.Contains(n)).Select(n => n.transform.position).ToArray();
        // The grid from -9 to 8 by -5 to 4 has 18 × 10 = 180 integer points, so 180 distinct
        // spawns fill every one.
        Assert.Equal(180, spawned.Distinct().Count());
        Assert.All(spawned, p => Assert.True(p.x >= -9 && p.x <= 8 && p.y >= -5 && p.y <= 4 && p.x % 1 == 0 && p.y % 1 == 0));

        Vector3 b1 = new Vector3(1, 1, 0), b2 = new Vector3(-1, -1, 5);
        // A point 0.15 outside the box on both axes still counts as inside, even with z 9 beyond
        // both corners, while 0.25 outside along one axis does not.
        Assert.True(Game().PointInBounds(new Vector3(-1.15f, 1.15f, 9), b1, b2));
        Assert.False(Game().PointInBounds(new Vector3(1.25f, 0, 0), b1, b2));
        Assert.False(Game().PointInBounds(new Vector3(0, -1.25f, 0), b2, b1));
    }
}
