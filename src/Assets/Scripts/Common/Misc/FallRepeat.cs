/*
 * Records the object's position at Start, and whenever it falls below yLimit moves it back there
 * with its rigidbody velocity zeroed.
 */
using UnityEngine;

public class FallRepeat : MonoBehaviour
{
    public float yLimit = -10f;

    private Vector3 startPos;

    public virtual void Start()
    {
        startPos = transform.position;
    }

    public virtual void Update()
    {
        if (transform.position.y < yLimit)
        {
            transform.position = startPos;
            rigidbody.velocity = Vector3.zero;
        }
    }
}
