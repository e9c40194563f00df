/// <summary>
/// Pairs an integer id with a float distance; plain data with no methods.
/// </summary>
public class node_distance
{
    public int id;
    public float distance;
}
