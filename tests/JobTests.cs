using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scene is static, as in Unity: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    readonly StringWriter played = new StringWriter();

    public JobTests()
    {
        Console.SetOut(played);
        Program.Start();
    }

    int Played(string clip)
    {
        return played.ToString().Split('\n').Count(l => l.Trim() == clip);
    }

    [Fact]
    public void Menu_steps_within_its_bounds_configures_the_game_and_clicks()
    {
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
}
