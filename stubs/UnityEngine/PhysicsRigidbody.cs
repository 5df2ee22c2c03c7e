// Stand-in for the Unity engine (UnityEngine): Rigidbody and its enums. Written from the callers in src/.
// A plain holder, no simulation: it keeps its values; forces change velocity by their ForceMode rule.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 centerOfMass { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        // PhysX clears the velocities of a body put to sleep.
        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocity += Change(force, mode); }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { angularVelocity += Change(torque, mode); }
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.rotation * torque, mode); }

        // The force moves the body and turns it about its centre of mass.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        // Pushes away from the explosion (lowered by upwardsModifier), falling off linearly to nothing at the radius;
        // a radius of 0 reaches everywhere at full force.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 center = worldCenterOfMass;
            Vector3 away = center - (explosionPosition - new Vector3(0f, upwardsModifier, 0f));
            float distance = (center - explosionPosition).magnitude;
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce(away.normalized * (explosionForce * scale), mode);
        }

        // Force: v += F/m*dt; Acceleration: v += F*dt; Impulse: v += F/m; VelocityChange: v += F. A kinematic body takes none.
        Vector3 Change(Vector3 f, ForceMode mode)
        {
            if (isKinematic) return Vector3.zero;
            switch (mode)
            {
                case ForceMode.Force: return f * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f * (1f / mass);
                default: return f;
            }
        }
    }
}
