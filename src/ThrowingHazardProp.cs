/*
 * Throws pooled projectiles at the player vehicle once the game has started and the vehicle is
 * within throwRange. OnEnable takes the vehicle from GameManager and restores the starting
 * rotation. Each frame, Update first decides whether to hide the FX child and stop: it does so
 * when there is no vehicle, the game has not started, or the prop's z is below -1800. After the
 * vehicle crashes, the target switches to the driver's main body. A throw needs three things: the
 * target inside the facing cone, a clear line to the target, and throwRate seconds since the last
 * throw.
 */
using UnityEngine;

public class ThrowingHazardProp : MonoBehaviour
{
    public float throwRange;
    public float throwForce;
    public float throwRate;
    float lastThrow;
    public LayerMask throwObstructionMask;
    public float playerPredictionScale;
    Vector3 playerPredictionPoint;

    public float facingSpeed;

    Transform xForm, fxRoot, throwPoint;
    ObjectPool pool;
    Quaternion startRotation;

    float throwAngleMax = 50f;
    
    Vehicle vehicle;
    Transform targetXForm;

    int patrolIndex;
    bool vehicleCrashed;

    void Awake()
    {
        xForm = transform;
        fxRoot = xForm.Find("FX");
        startRotation = xForm.rotation;
        // Awake needs children named FX and ThrowPoint and an ObjectPool on this object; OnEnable
        // and Update dereference all three.
        throwPoint = xForm.Find("ThrowPoint");
        pool = GetComponent<ObjectPool>();
    }

    void OnEnable()
    {
        // Without a GameManager the vehicle stays null, and Update then keeps the prop hidden.
        if (!GameManager.instance)
            return;
        vehicle = GameManager.instance.playerVehicle;
        targetXForm = vehicle.comXForm;
        vehicleCrashed = false;
        xForm.rotation = startRotation;
        fxRoot.gameObject.SetActive(true);
    }

    void Update()
    {
        bool hide = vehicle == null || !GameManager.gameStarted || xForm.position.z < -1800f;
        fxRoot.gameObject.SetActive(!hide);
        if (hide) return;

        // vehicleCrashed latches, so the target is switched only once per enable; OnEnable clears
        // it again.
        if (vehicle.crashed && !vehicleCrashed)
        {
            targetXForm = vehicle.myDriver.mainBody.transform;
            vehicleCrashed = true;
        }

        float distanceFromTarget = Vector3.Distance(xForm.position, targetXForm.position);

        if (distanceFromTarget < throwRange)
        {
            LookAt(targetXForm.position);
            // Turning is gradual, so nothing is thrown until the forward vector is within
            // throwAngleMax (50) degrees of the target.
            if (Vector3.Angle(xForm.forward, (targetXForm.position - xForm.position).normalized) > throwAngleMax)
                return;

            var vel = vehicleCrashed ? vehicle.myDriver.mainBody.velocity : vehicle.rBody.velocity;
            // Leads the target along its velocity, scaled by relative distance. With throwRange
            // 40, distance 20, speed 10 and playerPredictionScale 1, the point is 10 * 1 * 0.5 = 5
            // units ahead. The next line raises it by Lerp(0, 3, 0.5) = 1.5.
            playerPredictionPoint = targetXForm.position + vel.normalized * (vel.magnitude * playerPredictionScale * (distanceFromTarget / throwRange));
            playerPredictionPoint.y += Mathf.Lerp(0, 3, distanceFromTarget / throwRange);
            RaycastHit hit;
            // The line-of-sight test runs to the target itself, not to the predicted point, and
            // ignores triggers.
            if (Physics.Linecast(throwPoint.position, targetXForm.position, out hit, throwObstructionMask, QueryTriggerInteraction.Ignore))
                return; // Player is blocked

            if (Time.time - lastThrow > throwRate)
            {
                var projectile = pool.GetObject();
                projectile.SetActive(true);
                // Handing over the pool lets the projectile release itself on impact or timeout.
                projectile.GetComponent<ThrowingHazardPropProjectile>().pool = pool;
                projectile.transform.position = throwPoint.position;
                projectile.transform.rotation = throwPoint.rotation;
                // A straight-line velocity of magnitude throwForce aimed at the predicted point.
                projectile.GetComponent<Rigidbody>().velocity = (playerPredictionPoint - throwPoint.position).normalized * throwForce;
                lastThrow = Time.time;
            }
        }
    }

    void LookAt(Vector3 point)
    {
        Vector3 curForward = xForm.forward;
        Vector3 nextForward = (point - xForm.position).normalized;
        // Both vectors are flattened, so the prop only yaws; RotateTowards turns it by at most
        // facingSpeed degrees per second.
        curForward.y = nextForward.y = 0;
        Vector3 newForward = Vector3.RotateTowards(curForward, nextForward, Mathf.Deg2Rad * facingSpeed * Time.deltaTime, 1f);
        xForm.rotation = Quaternion.LookRotation(newForward);
    }
}
