/*
 * Holds one node's coin balance, its links with a weight on each, and its on-screen look.
 * game_controller creates it with create and links it in pairs through Connect. It then changes
 * balances with giveCoinsToConnected or getCoinsFromConnected, which move each link's weight
 * across every link at once. Because the paired links carry equal weights, each such move leaves
 * the sum of all balances unchanged. SetInitialState and ResetNode snapshot and restore the
 * balance so a level can be replayed. The text and sprite colour are refreshed on every balance
 * change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class node_controller : MonoBehaviour
{

    public Text text;
    public int node_id;
    public int coin_count;
    private int initial_coins;
    /// <summary>
    /// Parallel to weights: weights[i] is the weight of the link to connected_nodes[i], and Connect
    /// appends to both together.
    /// </summary>
    public List<GameObject> connected_nodes;
    private List<int> weights;
    private List<DistanceJoint2D> joints;
    /// <summary>
    /// Random from 1 to 5, set in create; reaching it marks the node complete.
    /// </summary>
    public int max_connections;
    /// <summary>
    /// Set once the link count reaches max_connections; forced links can push the count past it.
    /// </summary>
    public bool complete = false;
    public GameObject line;
    public GameObject transaction;
        
    private int max_weight;
    SpriteRenderer SR;
    CircleCollider2D circleCollider;

    /// <summary>
    /// Reads GameSettings, so the settings object must exist before nodes spawn. Nodes shrink as
    /// difficulty rises, from scale 8 on easy to 5 on crazy or above.
    /// </summary>
    void Awake()
    {
        
        circleCollider = gameObject.GetComponent<CircleCollider2D>();

        weights = new List<int>();
        connected_nodes = new List<GameObject>();
        joints = new List<DistanceJoint2D>();

        SR = gameObject.GetComponent<SpriteRenderer>();

        switch(GameSettings.GlobalGameSettings.Difficulty)
        {
            case 0:
                gameObject.transform.localScale = new Vector3 (8,8,1);
                break;
            case 1:
                gameObject.transform.localScale = new Vector3 (7,7,1);
                break;
            case 2:
                gameObject.transform.localScale = new Vector3 (6,6,1);
                break;
            case 3:
                gameObject.transform.localScale = new Vector3 (5,5,1);
                break;
            default:
                 gameObject.transform.localScale = new Vector3 (5,5,1);
                break;


        }


    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public Vector3 v2tov3(Vector2 v, float z=0)
    {
        return new Vector3(v.x,v.y,z);
    }

    /// <summary>
    /// Returns count evenly spaced values from a to b inclusive; (-1, 1, 3) gives -1, 0, 1, and a
    /// count of 1 gives a single 0 so one line sits on the centre.
    /// </summary>
    public List<float> GetSpacing(float a, float b, int count){
     
        List<float> result = new List<float>();
        if (count == 1)
        {
            result.Add(0);
            return result;
        }
        float delta = (b-a)/(count-1);
        for (int i = 0; i < count; i++)
        {
            result.Add(a+i*delta);
        }
        return result;
    }

    /// <summary>
    /// Draws one line per unit of weight, each shifted along the perpendicular by its spacing times
    /// 0.2. Weight 3 gives parallel lines at -0.2, 0 and 0.2 from the centre line. The lines are
    /// children of this node, so they go when the node is destroyed.
    /// </summary>
    public void DrawLine(int connection)
    {
        Vector2 A = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
        Vector2 B = new Vector2(connected_nodes[connection].transform.position.x, connected_nodes[connection].transform.position.y);

        Vector2 direction = (B-A).normalized; 
        Vector2 perp = new Vector2(-direction.y,direction.x);
        perp *= 0.2f;

        int w = weights[connection];

        List<float> weights_spacing = GetSpacing(-1f,1f,w);


        for (int i = 0; i < weights[connection]; i++)
        {
            GameObject new_line = Instantiate(line, gameObject.transform);
            new_line.GetComponent<LineRenderer>().SetPosition(0,v2tov3(A + weights_spacing[i]*perp));
            new_line.GetComponent<LineRenderer>().SetPosition(1,v2tov3(B + weights_spacing[i]*perp));
        }
    

    }

    /// <summary>
    /// Sets every joint's distance to the mean of all of them.
    /// </summary>
    public void SetJointsToAvg()
    {
        float sum = 0;
        for (int i = 0; i < joints.Count; i++)
        {
            sum += joints[i].distance;
        }

        float avg_d = sum/joints.Count;


        for (int i = 0; i < joints.Count; i++)
        {
            joints[i].distance = avg_d;
        }

    }

    /// <summary>
    /// The "node_" name is what checkhit looks for. Random.Range(1,6) on ints yields 1 to 5.
    /// </summary>
    public void create(int id, int init_coins, int maxweight){
        this.node_id = id;
        this.coin_count = init_coins;

        this.name = "node_"+node_id.ToString();
        this.max_connections = Random.Range(1,6);
        this.max_weight = maxweight;
        updateText();
    }


    public void setCoins(int coins)
    {
        this.coin_count = coins;
        updateText();
    }

    public List<int> connectedNodeIDS()
    {
        List<int> conn = new List<int>();
        for (int i = 0; i < connected_nodes.Count; i++)
        {
            conn.Add(connected_nodes[i].GetComponent<node_controller>().node_id);
        }
        return conn;
    }

    public string connectedNodesAsString()
    {
        string conn = " ";
        for (int i = 0; i < connected_nodes.Count; i++)
        {
            conn += " " + connected_nodes[i].name;
        }
        return conn;
    }

    /// <summary>
    /// Weight of the most recent link, read right after a successful Connect so the reverse link
    /// can copy it.
    /// </summary>
    public int LastNodeWeight()
    {
        return weights[weights.Count-1];
    }

    /// <summary>
    /// Refuses when full unless forced, and refuses a node already linked even when forced. A
    /// positive weight is copied; otherwise a random weight from 1 to max_weight is chosen, since
    /// the int upper bound is exclusive.
    /// </summary>
    public bool Connect(GameObject node, bool force_connection=false, int weight = 0)
    {

        if (!force_connection && complete)
        {
            return false;
        }


        for (int i = 0; i < connected_nodes.Count; i++)
        {
            if (connected_nodes[i].GetComponent<node_controller>().node_id == node.GetComponent<node_controller>().node_id)
            {
                return false;
            }
        }
        connected_nodes.Add(node);

        if (weight>0)
        {
            weights.Add(weight);
        }
        else
        {
            weights.Add(Random.Range(1,max_weight+1));
        }


        if (connected_nodes.Count >= max_connections)
        {
            this.complete = true;
        }
        
        return true;

    }
	/// <summary>
	/// Each neighbour loses its link weight and this node gains it; links of weight 1 and 3 add 4
	/// here. With playSound false, as during scrambling, no sound or transaction effect is made.
	/// </summary>
	public bool getCoinsFromConnected(bool playSound=true)
	{

		if (playSound)
		{
			AudioManager.Instance.playRandomCoin();
		}
        for (int i = 0; i < connected_nodes.Count; i++)
        {
            int w = weights[i];
            connected_nodes[i].GetComponent<node_controller>().getCoin(w);
            this.coin_count+=w;

            if (playSound)
            {
				GameObject trans = Instantiate(transaction, gameObject.transform);
                trans.GetComponent<transaction_controller>().configure(connected_nodes[i].transform.position,gameObject.transform.position);
            }

        }
        updateText();
        return true;
    }

    /// <summary>
    /// Mirror of getCoinsFromConnected: this node pays each link's weight to that neighbour, so
    /// links of weight 1 and 3 subtract 4 here.
    /// </summary>
    public bool giveCoinsToConnected(bool playSound=true)
    {

		if (playSound)
		{
			AudioManager.Instance.playRandomCoin();
		}
        for (int i = 0; i < connected_nodes.Count; i++)
        {
            int w = weights[i];
            connected_nodes[i].GetComponent<node_controller>().giveCoin(w);
            this.coin_count-=w;

            if (playSound)
            {
				GameObject trans = Instantiate(transaction, gameObject.transform);
                trans.GetComponent<transaction_controller>().configure(gameObject.transform.position, connected_nodes[i].transform.position);
            }
        }
        updateText();
        return true;
    }

    /// <summary>
    /// Called on the receiving neighbour during a give; getCoin is the paying side of a get.
    /// </summary>
    public void giveCoin(int count=1)
    {
        this.coin_count+=count;
        updateText();
    }

    public void getCoin(int count=1)
    {
        this.coin_count-=count;
        updateText();
    }

    /// <summary>
    /// Dark red marks a negative balance; anything else is black.
    /// </summary>
    private void updateText()
    {
        text.text = coin_count.ToString();
        if (coin_count < 0)
            SR.color = new Color(0.5f,0f,0f,1.0f);
        else
            SR.color = Color.black;
    }
    /// <summary>
    /// Taken after scrambling, so ResetNode returns to the scrambled start rather than to zero.
    /// </summary>
    public void SetInitialState()
    {
        this.initial_coins = coin_count;
    }

    public void ResetNode()
    {
        this.coin_count = this.initial_coins;
        updateText();
    }
}
