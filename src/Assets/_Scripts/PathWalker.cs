/*
 * Moves and turns this object toward each path point in turn, then deactivates it after the last
 * one. Disabling resets it to its start position and first point, so it runs the path again when
 * re-enabled.
 */
using UnityEngine;

public class PathWalker : MonoBehaviour {
    public Transform[] path;
    public System.Action onPathComplete;

    public float moveSpeed;
    public float facingSpeed;
    public Vector3 offset = new Vector3(0f, 0.01f, 0f);

    Vector3 startPosition;

    int index = 0;

    void Awake()
    {
        startPosition = transform.position;
    }

    void Update()
    {
        Vector3 targetPosition = path[index].position + offset;
        transform.position = Vector3.MoveTowards(transform.position, targetPosition, moveSpeed * Time.deltaTime);
        transform.rotation = 
            Quaternion.RotateTowards(
                transform.rotation, 
                Quaternion.LookRotation(targetPosition - transform.position, Vector3.up), 
                facingSpeed * Time.deltaTime);

        // A point counts as reached within 1 unit, so the walker never has to land exactly on it.
        if(Vector3.Distance(transform.position, targetPosition) < 1f)
        {
            index++;
            if(index == path.Length)
                gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        transform.position = startPosition;
        index = 0;
    }
}
