/*
 * When a collider tagged "Player" enters this trigger, its parent transform is moved and rotated
 * to match refPoint.
 */
using UnityEngine;

public class Teleport : MonoBehaviour
{
    public Transform refPoint;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            Transform rider = other.transform.parent;
            rider.position = refPoint.position;
            rider.rotation = refPoint.rotation;
        }
    }
}
