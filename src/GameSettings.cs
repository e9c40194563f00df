/*
 * Holds the chosen game mode and difficulty in one instance that lives across scene loads, and
 * turns them into level parameters that the game scene reads. Menu buttons step Mode or Difficulty
 * within the bounds of the name lists and reconfigure right away. ConfigureGame takes the node
 * count, undo limit and edge weight cap from the NODES and WEIGHTS tables at the difficulty index.
 * LoadGame configures before it switches scenes, so the new level gets the current choices.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameSettings : MonoBehaviour
{


    public static GameSettings GlobalGameSettings;

    public int genus;
    public bool level_built = false;
	public int max_undos = 1;

    public int Mode;
    public int Difficulty;

    public List<string> mode_str;
    public List<string> diff_str;

    public int[] NODES;
    public int[] WEIGHTS;


    public int n_nodes = 20;

    public int spawn_grid_width = 18;
    public int spawn_grid_height = 10;
    public int max_weight = 3;

    void Awake()
    {
        if(GlobalGameSettings == null)
        {
            DontDestroyOnLoad(gameObject);
            GlobalGameSettings = this;
            
        }
        else if(GlobalGameSettings != this)
        {
            Destroy(gameObject);
        }

        mode_str = new List<string>();
        diff_str = new List<string>();

        mode_str.Add("classic");
        mode_str.Add("weighted");

        diff_str.Add("easy");
        diff_str.Add("medium");
        diff_str.Add("hard");
        diff_str.Add("crazy");

    }

    public void LoadMenu()
    {
        AudioManager.Instance.playClick();
        SceneManager.LoadScene("home");
    }
    public void LoadGame()
    {
        ConfigureGame();
        SceneManager.LoadScene("game");
    }


    public void IncreaseDifficulty()
    {
        AudioManager.Instance.playClick();
        // Clamping to diff_str.Count-1 keeps Difficulty between 0 and 3, and NODES and WEIGHTS are
        // read at this same index.
        Difficulty = Mathf.Clamp(Difficulty+1, 0, diff_str.Count-1);
        ConfigureGame();
    }
    public void DecreaseDifficulty()
    {
        AudioManager.Instance.playClick();
        Difficulty = Mathf.Clamp(Difficulty-1, 0, diff_str.Count-1);
        ConfigureGame();
    }

    public void NextGameMode()
    {
        AudioManager.Instance.playClick();
        // Mode is clamped rather than wrapped, so pressing next on the last mode leaves it
        // unchanged.
        Mode = Mathf.Clamp(Mode+1, 0, mode_str.Count-1);
        ConfigureGame();
    }
    public void PrevGameMode()
    {
        AudioManager.Instance.playClick();
        Mode = Mathf.Clamp(Mode-1, 0, mode_str.Count-1);
        ConfigureGame();
    }


    public void ConfigureGame()
    {

            n_nodes = NODES[Difficulty];
            max_weight = 1;
            // Undos double with each difficulty step: 1, 2, 4 and 8 from easy to crazy.
            max_undos = (int)Mathf.Pow(2,Difficulty);

        // Only the weighted mode reads WEIGHTS, and classic keeps every link at weight 1.
        if (Mode >=1)
        {
            max_weight = WEIGHTS[Difficulty];
        }

    }

    public string Diff2Str()
    {
        return diff_str[Difficulty];
    }
    public string Mode2Str()
    {
        return mode_str[Mode];
    }



}
