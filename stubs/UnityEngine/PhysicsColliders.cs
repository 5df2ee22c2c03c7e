// Stand-in for the Unity engine (UnityEngine): Collider, BoxCollider, WheelCollider, WheelHit. Written from the callers in src/.
// Plain holders, no simulation: a wheel never touches ground.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // World-space bounding box; a shapeless collider has an empty box at its position.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // The point of the bounding box nearest to position (position itself when inside).
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // The world-space box around the eight transformed corners.
        public override Bounds bounds
        {
            // A disabled collider still reports its full box here, whereas in Unity the bounds of
            // a disabled collider are empty.
            get
            {
                Vector3 half = size * 0.5f;
                Vector3 min = transform.TransformPoint(center - half), max = min;
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z);
                    Vector3 p = transform.TransformPoint(center + corner);
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public struct WheelHit
    {
        public Vector3 point { get; set; }
    }

    public class WheelCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }

        // Nothing to touch, so the wheel hangs free and does not turn.
        public bool isGrounded { get { return false; } }
        public float rpm { get { return 0f; } }
        public bool GetGroundHit(out WheelHit hit) { hit = default(WheelHit); return false; }

        // A free wheel hangs at full suspension travel below its centre, turned by the steer angle.
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.TransformPoint(center) - transform.up * suspensionDistance;
            quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
        }
    }
}
