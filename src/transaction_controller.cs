using UnityEngine;

// The coin that flies on a give or a take; it destroys itself when it arrives.
public class transaction_controller : MonoBehaviour
{
    public float speed = 20f;
    private Vector3 target;

    public void configure(Vector3 from, Vector3 to)
    {
        transform.position = from;
        target = to;
    }

    void Update()
    {
        Vector2 d = target - transform.position;
        float step = speed * Time.deltaTime;
        if (d.magnitude <= step)
        {
            Destroy(gameObject);
            return;
        }
        Vector2 p = transform.position;
        transform.position = p + step * d.normalized;
    }
}
