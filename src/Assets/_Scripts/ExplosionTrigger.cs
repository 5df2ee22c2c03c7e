/*
 * Explodes a breakable object when the player's vehicle or a hamster ball enters its trigger. It
 * shows the effect, hides the mesh, freezes the object's physics and disables any traffic
 * colliders.
 */
using UnityEngine;

public class ExplosionTrigger : MonoBehaviour {
    public GameObject meshToHide;
    public Rigidbody rbody;
    public GameObject FX;
    public bool disableSelf = false;

    int vehicleLayer;
    int hamsterLayer;

    void Awake()
    {
        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        hamsterLayer = LayerMask.NameToLayer("HamsterBall");
        // Replaces any Rigidbody assigned in the Inspector with the nearest one in the parent
        // chain.
        rbody = GetComponentInParent<Rigidbody>();
    }

    public void Explode()
    {
        HeartBeatLightController.instance.Flash();
        FX.SetActive(true);
        meshToHide.SetActive(false);
        if (rbody)
        {
            rbody.isKinematic = true;
            rbody.detectCollisions = false;
        }

        VehicleTraffic traffic = GetComponentInParent<VehicleTraffic>();
        if (traffic)
            traffic.colliderRoot.SetActive(false);
        if (disableSelf)
            gameObject.SetActive(false);
    }

    void OnEnable()
    {
        FX.SetActive(false);
    }

    void OnTriggerEnter(Collider other)
    {
        // An active effect marks the object as already exploded, so later entries are ignored.
        if (FX.activeSelf)
            return;

        // A vehicle explodes the object only if the player's vehicle can survive the hit, and then
        // that vehicle takes the hit; otherwise nothing happens here.
        if (other.gameObject.layer == vehicleLayer && GameManager.instance.playerVehicle.CouldSurviveHit())
        {
            Explode();
            GameManager.instance.playerVehicle.TakeHit();
        }
        else if (other.gameObject.layer == hamsterLayer)
            Explode();
    }
}
