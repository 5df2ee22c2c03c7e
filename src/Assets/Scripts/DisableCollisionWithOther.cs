/*
 * Optionally puts the Rigidbody to sleep at Awake. After the first contact with a Player-tagged
 * object, collisions between that object's first child collider and this one are ignored, so that
 * first contact still happens.
 */
using UnityEngine;

public class DisableCollisionWithOther : MonoBehaviour
{
    public bool startAsleep = true;

    void Awake()
    {
        if (startAsleep)
        {
            GetComponent<Rigidbody>().Sleep();
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Player")
        {
            Physics.IgnoreCollision(collision.gameObject.GetComponentInChildren<Collider>(), GetComponent<Collider>());
        }
    }
}
