/*
 * Runs one puzzle round. Nodes are placed at Voronoi sites, linked to their nearest unblocked
 * neighbours, and then scrambled with random coin moves. After that, touches become moves: a short
 * tap gives coins along every link of a node, and holding for holdTime gets coins from every
 * neighbour. Each move counts against a budget equal to the node count and goes into an undo log
 * of bounded length. The round is won when no node is negative within the budget and lost when the
 * budget runs out first. Per-node balances and links live in node_controller, and sizes and limits
 * come from GameSettings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using csDelaunay;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// One logged move: the node index plus 1 for a give or -1 for a get, so Undo can apply the
/// opposite action.
/// </summary>
public struct Move{

	public int ID;
	public int DIR;

	public Move(int id, int dir)
	{
		this.ID = id;
		this.DIR = dir;
	}

}

public class game_controller : MonoBehaviour
{
    
	/// <summary>
	/// Voronoi output from the most recent SpawnLevel2; nodes are placed at the site positions.
	/// </summary>
	private Dictionary<Vector2f, Site> sites;
    private List<Edge> d_edges;

	/// <summary>
	/// Undo history, oldest first, which LogMove caps at max_undos entries.
	/// </summary>
	private List<Move> MoveLog;

	public Text undoCount;
    public Text ui_score;

	public GameObject banner;
	public GameObject ingameMenu;

	public Text endgametext;

	public Image hold_timer;
    private RectTransform m_RectTransform;

    /// <summary>
    /// Move budget for the round; DistributeCoins sets it to the node count, so a 20-node level
    /// allows 20 moves.
    /// </summary>
    private int mixup_count = 0;
    private int winlose = 0;

    public GameObject node_prefab;
    private List<GameObject> nodes;
    /// <summary>
    /// Keys of the form "a_b" for each link already drawn, rebuilt by calculateGenus so no link is
    /// counted or drawn twice.
    /// </summary>
    private List<string> edges;
    private List<edge> Edges;

    private int max_moves;
	private int num_moves;
    private int[,] spawnGrid;

    private bool complete;

	private bool touch_enabled = true;

	/// <summary>
	/// Seconds the current touch has spent over a node; at holdTime (0.25 s) the touch becomes a
	/// get instead of a give.
	/// </summary>
	private float acumTime = 0;
	private float holdTime = 0.25f;
	private float touch_start_time;

    /// <summary>
    /// Update ignores input and end checks until setReady sets this, 0.1 s after each build or
    /// restart.
    /// </summary>
    private bool ready;

    IEnumerator setReady(float Count)
    {

        yield return new WaitForSeconds(Count);
        ready = true;
        yield return null;
    }

    /// <summary>
    /// The lists are created here because Start calls Reset, which iterates nodes before any level
    /// exists.
    /// </summary>
    void Awake()
    {
        edges = new List<string>();
        nodes = new List<GameObject>();
        MoveLog = new List<Move>();
    }
    
    void Start()
    {
        Reset();
    }

    /// <summary>
    /// Points are uniform over a rectangle centred on the origin; an 18 by 10 area gives x in -9..9
    /// and y in -5..5.
    /// </summary>
    List<Vector2f> CreateRandomPoint(int n, float x_range, float y_range)
    {
        List<Vector2f> points = new List<Vector2f>();
		// Create the Vector2 points at random locations
        for (int i = 0; i < n; i++)
        {
            points.Add(new Vector2f(Random.Range(-x_range/2, x_range/2), Random.Range( -y_range/2, y_range/2)));
        }
        return points;
    }

    /// <summary>
    /// Marks every cell free (1); only SpawnLevel reads this grid.
    /// </summary>
    void createSpawnGrid()
    {
        spawnGrid = new int[GameSettings.GlobalGameSettings.spawn_grid_width,GameSettings.GlobalGameSettings.spawn_grid_height];
        for (int i = 0; i < GameSettings.GlobalGameSettings.spawn_grid_width; i++)
        {
            for (int j = 0; j < GameSettings.GlobalGameSettings.spawn_grid_height; j++)
            {
                spawnGrid[i,j] = 1;
            }
        }
    }

    /// <summary>
    /// Builds a brand new level. If SpawnLevel2 finds the graph disconnected, it calls this method
    /// again, so one press can rebuild several times, each with its own click.
    /// </summary>
    public void Reset()
    {
        AudioManager.Instance.playClick();
        ready = false;

        num_moves = 0;
        mixup_count = 0;
        GameSettings.GlobalGameSettings.level_built = false;

        for (int i = 0; i < nodes.Count; i++)
        {
            // DestroyImmediate removes the old nodes and their colliders at once, so the linecasts
            // in MakeConnections during this same call meet only the new nodes.
            GameObject.DestroyImmediate(nodes[i]);
        }
        nodes.Clear();

        MoveLog = new List<Move>();

        undoCount.enabled=false;

        createSpawnGrid();
        SpawnLevel2(GameSettings.GlobalGameSettings.n_nodes);
        complete = false;
        banner.SetActive(false);
        ingameMenu.SetActive(false);

        StartCoroutine("setReady",0.1f);

    }


    /// <summary>
    /// Replays the current level. Each node's balance goes back to the snapshot taken after
    /// scrambling, while links, weights and mixup_count stay the same.
    /// </summary>
    public void ResetLevel()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            nodes[i].GetComponent<node_controller>().ResetNode();
        }
        ready = false;
        num_moves = 0;
        complete = false;
        MoveLog = new List<Move>();
        undoCount.enabled=false;
        banner.SetActive(false);
        ingameMenu.SetActive(false);

        StartCoroutine("setReady",0.1f);

        AudioManager.Instance.playClick();

    }

    /// <summary>
    /// Returns true at the first negative balance, and false for an empty node list.
    /// </summary>
    public bool isAnyNodeInDebt()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            if (nodes[i].GetComponent<node_controller>().coin_count < 0)
                return true;
        }
        return false;
    }



    // Update is called once per frame
    void Update()
    {
        if (!ready)
        {
            return;
        }

		// paused
		if (ingameMenu.activeSelf)
		{
			return;
		}

        // Both end checks below run every frame until one of them shows the banner and returns.
        updateScore();

        // Out of moves: reaching mixup_count without clearing debt shows the lose banner; a
        // clearing last move goes on to the win test below.
        if (num_moves>=mixup_count && !complete)
        {
            winlose = 0;
            endgametext.text = "no moves left :(";
			banner.SetActive(true);
            return;
        }

        // Since every move keeps the total of all balances at zero, having no node in debt means
        // every node is exactly zero. Clearing the log afterwards hides the undo control once the
        // round is won.
        if (complete && num_moves <= mixup_count)
        {
            
            endgametext.text = "debt cleared!";
			banner.SetActive(true);
			MoveLog.Clear();
			updateUndoText();
            return;
        }

		// Only the first touch is read. A touch collects hold time only on frames spent over a
		// node. Once the hold fires, input is disabled until that finger lifts, so one hold makes
		// one get and its release is not also taken as a give.
		if (touch_enabled)
		{
			if (Input.touchCount > 0)
			{

				if (Input.GetTouch(0).phase == TouchPhase.Began)
				{
					touch_start_time = Time.time;
				}

				// Contact on top of node?
				if (checkhit(Input.GetTouch(0).position))
				{
					acumTime += Time.deltaTime;
				}

				// held long - try get coin form connected nodes
				if (acumTime >= holdTime)
				{
					checkhitget(Input.GetTouch(0).position);
					acumTime = 0;
					touch_enabled = false;
					
				}
				// anything else is a give event
				else if (Input.GetTouch(0).phase == TouchPhase.Ended)
				{
					acumTime = 0;
					checkhitgive(Input.GetTouch(0).position);
				}
			}
		}
		else
		{
			if (Input.touchCount > 0)
			{
				if (Input.GetTouch(0).phase == TouchPhase.Ended)
				{
					acumTime = 0;
					touch_enabled = true;
				}

			}

		}


    }

    /// <summary>
    /// A raycast with zero direction finds the collider under the point; the name test matches the
    /// "node_N" names set in create.
    /// </summary>
    bool checkhit(Vector2 pos)
    {
        Vector2 worldPos = Camera.main.ScreenToWorldPoint(pos);
        RaycastHit2D hit = Physics2D.Raycast(worldPos, Vector2.zero);
        if (hit)
        {
            if (hit.transform.gameObject.name.Contains("node"))
                return true;
        }
        return false;
    }

    /// <summary>
    /// num_moves rises before the give is applied and logged; complete is re-evaluated after every
    /// release, even one over empty space.
    /// </summary>
    void checkhitgive(Vector2 pos)
    {
        // setup a ray to cast at the object
        Vector2 worldPos = Camera.main.ScreenToWorldPoint(pos); 
        RaycastHit2D hit = Physics2D.Raycast(worldPos, Vector2.zero );
        // did the raycast hit anyone?
        if (hit)
        {
            num_moves++;
            hit.transform.gameObject.GetComponent<node_controller>().giveCoinsToConnected(true);
			LogMove(hit.transform.gameObject.GetComponent<node_controller>().node_id,1);
        }
        complete = !isAnyNodeInDebt();
    }

    /// <summary>
    /// Mirror of checkhitgive for a held touch: a get is applied and logged with direction -1.
    /// </summary>
    void checkhitget(Vector2 pos)
    {
        // setup a ray to cast at the object
        Vector2 worldPos = Camera.main.ScreenToWorldPoint(pos); 
        RaycastHit2D hit = Physics2D.Raycast(worldPos, Vector2.zero );
        // did the raycast hit anyone?
        if (hit)
        {
            num_moves++;
            hit.transform.gameObject.GetComponent<node_controller>().getCoinsFromConnected(true);
			LogMove(hit.transform.gameObject.GetComponent<node_controller>().node_id,-1);
        }
        complete = !isAnyNodeInDebt();
    }

	/// <summary>
	/// Appends the move and then drops the oldest entry past max_undos; with a limit of 2, moves A,
	/// B and C leave B and C.
	/// </summary>
	void LogMove(int id, int direction)
	{
		Move newMove = new Move(id, direction);
		MoveLog.Add(newMove);
		if (MoveLog.Count > GameSettings.GlobalGameSettings.max_undos)
		{
			MoveLog.RemoveAt(0);
		}

		updateUndoText();
	}


	/// <summary>
	/// An undo applies the opposite action to the same node and gives the move back to the budget.
	/// </summary>
	public void Undo()
	{
		if (MoveLog.Count==0)
			return;
		Move last_move = MoveLog[MoveLog.Count-1];
		int id = last_move.ID;

		// A give is reversed with a get on the same node and the reverse for a get, with sound and
		// animation. nodes[id] works because each node's node_id equals its index in nodes.
		if (last_move.DIR == 1)
		{
			nodes[id].GetComponent<node_controller>().getCoinsFromConnected();
		}
		else if (last_move.DIR == -1)
		{
			nodes[id].GetComponent<node_controller>().giveCoinsToConnected();
		}
		// The budget is refunded, so undoing from the out-of-moves state brings num_moves below
		// mixup_count and Update takes input again.
		num_moves--;
        updateScore();
		MoveLog.RemoveAt(MoveLog.Count-1);
		updateUndoText();
		complete = false;
		banner.SetActive(false);
	}

	/// <summary>
	/// Shows "undo" when one undo is allowed in total, and otherwise the count used against the
	/// limit, such as "undo 2/4".
	/// </summary>
	void updateUndoText()
	{
		if (MoveLog.Count == 0)
		{
			undoCount.enabled = false;
		}
		else if (MoveLog.Count==1 && GameSettings.GlobalGameSettings.max_undos == 1)
		{
			undoCount.enabled = true;
			undoCount.text = "undo";
		}
		else if (MoveLog.Count>=1)
		{
			undoCount.enabled = true;
			undoCount.text = "undo " + MoveLog.Count.ToString() + "/" + GameSettings.GlobalGameSettings.max_undos.ToString();
		}
	}

    /// <summary>
    /// Grid-based placement. It rerolls until it finds a free cell (1) and marks the cell 0
    /// afterwards, so no two nodes share a cell. Cell (x,y) maps to world (x - width/2, y -
    /// height/2), so cell (0,0) on an 18 by 10 grid lands at (-9,-5).
    /// </summary>
    public void SpawnLevel(int n_nodes)
    {
        for (int i = 0; i < n_nodes; i++)
        {
            int x = Random.Range(0, GameSettings.GlobalGameSettings.spawn_grid_width);
            int y = Random.Range(0, GameSettings.GlobalGameSettings.spawn_grid_height);
            int tries = 0;
            while(spawnGrid[x,y]==0)
            {
                tries++;
                x = Random.Range(0, GameSettings.GlobalGameSettings.spawn_grid_width);
                y = Random.Range(0, GameSettings.GlobalGameSettings.spawn_grid_height);

            }

            float world_x = x-GameSettings.GlobalGameSettings.spawn_grid_width/2f;
            float world_y = y-GameSettings.GlobalGameSettings.spawn_grid_height/2f;

            GameObject new_node = Instantiate(node_prefab, new Vector2(world_x, world_y), Quaternion.identity, gameObject.transform);
            new_node.GetComponent<node_controller>().create(i, 0, GameSettings.GlobalGameSettings.max_weight);
            nodes.Add(new_node);
            spawnGrid[x,y] = 0;
        }

    }

    /// <summary>
    /// The dictionary holds at most one site per location, and nodes are numbered in its
    /// enumeration order, so each node_id matches its index in nodes. The build order matters:
    /// links first, then the connectivity check, then scrambling, then drawing.
    /// </summary>
    public void SpawnLevel2(int n_nodes)
    {
        // Spawn Nodes

        List<Vector2f> points = CreateRandomPoint(n_nodes, GameSettings.GlobalGameSettings.spawn_grid_width, GameSettings.GlobalGameSettings.spawn_grid_height);
        Rectf bounds = new Rectf(-GameSettings.GlobalGameSettings.spawn_grid_width/2f, -GameSettings.GlobalGameSettings.spawn_grid_height/2f, GameSettings.GlobalGameSettings.spawn_grid_width, GameSettings.GlobalGameSettings.spawn_grid_height);
        Voronoi voronoi = new Voronoi(points, bounds, 20);

        sites = voronoi.SitesIndexedByLocation;   //a dictionary of site coordinates indexed by location
        d_edges = voronoi.Edges;                  //a list of all Voronoi Edges in the graph

        int i = 0;
        foreach (KeyValuePair<Vector2f, Site> site in sites)
        {
            GameObject new_node = Instantiate(node_prefab, new Vector3(site.Key.x, site.Key.y, 0), Quaternion.identity, gameObject.transform);
            new_node.GetComponent<node_controller>().create(i++, 0, GameSettings.GlobalGameSettings.max_weight);
            
            nodes.Add(new_node);
        }

        MakeConnections();

        // A disconnected graph rebuilds the level from scratch; Reset shuffles and draws the new
        // level itself, so this call stops here.
        if (!WalkGraph())
        {
            Reset();
            return;
        }
            

        DistributeCoins();
        
		// calculateGenus also draws every link, so lines appear only for a level that passed the
		// connectivity check.
		calculateGenus();
    }

    /// <summary>
    /// Breadth-first walk from node 0, with parents serving as both the queue and the visited set.
    /// Links are always added in both directions, so reaching every node from node 0 means the
    /// graph is connected.
    /// </summary>
    private bool WalkGraph()
    {
        List<int> parents = new List<int>();
        parents.Add(0);
        for (int i = 0; i < parents.Count; i++)
        {

            List<int> children = nodes[parents[i]].GetComponent<node_controller>().connectedNodeIDS();
            for (int j = children.Count-1; j >= 0 ; j--)
            {
                if (parents.Contains(children[j]))
                {
                    children.RemoveAt(j);
                    continue;
                }
                parents.Add(children[j]);
            }
        }

        if (parents.Count != nodes.Count)
            return false;
        return true;
    }

    /// <summary>
    /// Returns a random index among nodes still below their link quota, or -1 when every node is
    /// full.
    /// </summary>
    private int getRandomIncomplete()
    {
       
        List<int> ids = new List<int>();


        for (int i = 0; i < nodes.Count; i++)
        {
            if (!nodes[i].GetComponent<node_controller>().complete)
            {
                ids.Add(i);
            }
        }
        if (ids.Count==0)
        {
            return -1;
        }
        return ids[Random.Range(0,ids.Count)];
    }

    /// <summary>
    /// Repeatedly picks a node below its quota and tries its neighbours nearest first. It stops for
    /// that node once the node is full or once the segment to the next candidate hits more than the
    /// two endpoint colliders, meaning something lies in between. Attempts are capped at three
    /// times n_nodes, so some nodes can stay below quota.
    /// </summary>
    public void MakeConnections()
    {
        int tries = 0;
        while(countRemainingNodes()>0)
        {
            tries++;
            if (tries>=GameSettings.GlobalGameSettings.n_nodes*3)
            {
                break;
            }
            int src_id = getRandomIncomplete();
            if (src_id == -1)
                break;

            List<node_distance> nearest = GetNodesInRange(nodes[src_id]);
            
            for (int i = 0; i < nearest.Count; i++)
            {

                RaycastHit2D[] hit = Physics2D.LinecastAll(nodes[src_id].transform.position,nodes[nearest[i].id].transform.position);
                if (nodes[src_id].GetComponent<node_controller>().complete || hit.Length>2)
                    break;

                // The source picks a random weight, and the target is then force-linked back with
                // that same weight even if already full, so every link is symmetric with equal
                // weights.
                if(nodes[src_id].GetComponent<node_controller>().Connect(nodes[nearest[i].id],false,0))
                {
                    int weight = nodes[src_id].GetComponent<node_controller>().LastNodeWeight();
                    nodes[nearest[i].id].GetComponent<node_controller>().Connect(nodes[src_id],true,weight);
                }

            }

        }
        GameSettings.GlobalGameSettings.level_built = true;
	}

    private void DistributeNodes()
    {
        for (int i = 0; i < nodes.Count-1; i++)
        {
            nodes[i].GetComponent<node_controller>().SetJointsToAvg();
        }
    }

    /// <summary>
    /// Starting from all-zero balances, applies nodes.Count silent random gives or gets. Moves keep
    /// the total at zero, so "no debt" after a pass means every node cancelled back to zero. In
    /// that case another pass is applied on top of the current balances, and the budget is set to
    /// nodes.Count again. The snapshot for ResetLevel is taken once the levels are in debt.
    /// </summary>
    private void DistributeCoins()
    {
        mixup_count = nodes.Count;
        for(int i = 0; i < mixup_count; i++)
        {
            int rand_direction = Random.Range(0,2);
            int id = Random.Range(0,nodes.Count);


            if (rand_direction==0)
            {
                nodes[id].GetComponent<node_controller>().giveCoinsToConnected(false);
            }
            else
            {
                nodes[id].GetComponent<node_controller>().getCoinsFromConnected(false);   
            }
        }

        if (!isAnyNodeInDebt())
        {
            DistributeCoins();
        }

        for (int i = 0; i < nodes.Count; i++)
        {
            nodes[i].GetComponent<node_controller>().SetInitialState();
        }

    }

    /// <summary>
    /// Counts each undirected link once through "a_b" and "b_a" keys and draws it from the node
    /// that lists it first. It stores E - V + 1, which for a connected graph is the number of
    /// independent loops; 5 nodes with 6 links give 2.
    /// </summary>
    private int calculateGenus()
    {
		// V
		int vertices = nodes.Count;

		// E
		// all nodes connected to nodes1
		edges.Clear();
		for (int i = 0; i < nodes.Count; i++)
		{
			for (int j = 0; j < nodes[i].GetComponent<node_controller>().connected_nodes.Count; j++)
			{
				string node1 = nodes[i].GetComponent<node_controller>().node_id.ToString();
				string node2 = nodes[i].GetComponent<node_controller>().connected_nodes[j].GetComponent<node_controller>().node_id.ToString();

				string AB = node1 + "_" + node2;
				string BA = node2 + "_" + node1;
				if (edges.Contains(AB) || edges.Contains(BA))
				{
					continue;
				}
				edges.Add(AB);
				nodes[i].GetComponent<node_controller>().DrawLine(j);
			}
		}

		int edge_count = edges.Count;

        GameSettings.GlobalGameSettings.genus = edge_count - vertices + 1;

        return GameSettings.GlobalGameSettings.genus;
    }
    
    /// <summary>
    /// Counts nodes still below their link quota; MakeConnections loops while this is above zero.
    /// </summary>
    private int countRemainingNodes()
    {
        int count = 0;
        foreach(GameObject node in nodes){
            if (!node.GetComponent<node_controller>().complete)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Prints the drawn-link keys once a level is built.
    /// </summary>
    public void DrawNodes()
    {
        if (GameSettings.GlobalGameSettings.level_built)
        {
            for (int i = 0; i < edges.Count; i++)
            {
                print(edges[i]);
            }
        }

    }

    void printNodeDebug()
    {
        for (int i = 0; i < GameSettings.GlobalGameSettings.n_nodes; i++)
        {
            Debug.Log(nodes[i].name + " => " + nodes[i].GetComponent<node_controller>().connectedNodesAsString());

        }


    }

    /// <summary>
    /// Returns every other node, not only nearby ones, sorted by ascending distance. Distance 0
    /// excludes the source node itself.
    /// </summary>
    public List<node_distance> GetNodesInRange(GameObject src_node)
    {
        List<node_distance> nearby_nodes = new List<node_distance>();

        for (int i = 0; i < nodes.Count; i++)
        {
            Vector2 d = nodes[i].transform.position - src_node.transform.position;

            node_distance delta = new node_distance();

            delta.id = i;
            delta.distance = d.magnitude;

            if (delta.distance > 0 )
                nearby_nodes.Add(delta);
        }

        nearby_nodes.Sort(delegate(node_distance s1, node_distance s2) { return s1.distance.CompareTo(s2.distance);});

        return nearby_nodes;
    }

    /// <summary>
    /// The box spanned by b1 and b2 is widened by 0.2 on x and y, and z is ignored; for b1 (0,0)
    /// and b2 (2,1), x passes from -0.2 to 2.2.
    /// </summary>
    public bool PointInBounds(Vector3 p, Vector3 b1, Vector3 b2)
    {

        float tol = 0.2f;

        Vector3 bottomLeft =  new Vector3(Mathf.Min(b1.x, b2.x)-tol, Mathf.Min(b1.y, b2.y)-tol, Mathf.Min(b1.z, b2.z));
        Vector3 topRight = new Vector3(Mathf.Max(b1.x, b2.x)+tol, Mathf.Max(b1.y, b2.y)+tol, Mathf.Max(b1.z, b2.z));
        if ((p.x >= bottomLeft.x && p.x <= topRight.x) && (p.y >= bottomLeft.y && p.y <= topRight.y))
        {
            return true;
        }
        return false;
    }

    public void LoadMenu()
    {
        GameSettings.GlobalGameSettings.LoadMenu();
    }

    public void LoadGame()
    {
        GameSettings.GlobalGameSettings.LoadGame();
    }
    /// <summary>
    /// Shows moves used against the budget, such as "3/20".
    /// </summary>
    private void updateScore()
    {
        ui_score.text = num_moves.ToString()+ "/" + mixup_count.ToString();
    }

	/// <summary>
	/// The banner is hidden while paused and shown again on close only if the round is won. Update
	/// returns early while the menu is open, so no moves register.
	/// </summary>
	public void toggleIngameMenu()
	{
        AudioManager.Instance.playClick();
		ingameMenu.SetActive(!ingameMenu.activeSelf);
        if (ingameMenu.activeSelf)
        {
            banner.SetActive(false);
        }
        else if (complete)
        {
            banner.SetActive(true);
        }
	}

}
