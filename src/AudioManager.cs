/*
 * Keeps a single sound player that lives across scene loads and plays the click clip or a random
 * coin clip as one-shots through the object's AudioSource, so sounds can overlap.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{

    public static AudioManager Instance;
    
	private new AudioSource audio;

	public AudioClip click;
	public AudioClip[] coins;


    void Awake()
    {
        if (Instance == null)
        {
            DontDestroyOnLoad(this.gameObject);
            Instance = this;
            
        }
        else if (Instance != this)
        {
            Destroy(this.gameObject);
        }

        audio = this.gameObject.GetComponent<AudioSource>();

    }


    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

	public void playClick()
	{
		audio.PlayOneShot(click);
	}

	public void playRandomCoin()
	{
		// With int arguments Random.Range excludes its upper bound, so any index from 0 to
		// coins.Length-1 can be picked.
		audio.PlayOneShot(coins[Random.Range(0,coins.Length)]);
	}


}
