using UnityEngine;

// Holds the vehicle's loose props (bodies under this object) and throws them out when the vehicle crashes.
public class PropEjector : MonoBehaviour
{
    const float spread = 0.25f;

    public void Eject(Vector3 velocity)
    {
        // Only active bodies are returned. The array is a snapshot, so unparenting inside the loop
        // does not skip any prop.
        foreach (Rigidbody prop in GetComponentsInChildren<Rigidbody>())
        {
            // Taken before unparenting. A prop sitting exactly on this object's origin gets a zero
            // vector.
            Vector3 away = (prop.transform.position - transform.position).normalized;
            prop.transform.SetParent(null, true);
            prop.isKinematic = false;
            prop.detectCollisions = true;
            // Example: velocity (0,0,20) with away (1,0,0) gives (0,0,20) + (1,1,0) * 5 =
            // (5,5,20).
            prop.velocity = velocity + (away + Vector3.up) * (velocity.magnitude * spread);
        }
    }
}
