// Stand-in for the Unity engine's physics: raycasts against the enabled BoxColliders of the scene
// (axis-aligned boxes), and a plain Rigidbody step that integrates its forces and rolls its wheels.
// No rotation and no collisions: a host delivers OnCollisionEnter.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous }

    [Serializable]
    public struct LayerMask
    {
        static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        /// <summary>
        /// Only these built-in names are known, so a layer named in the project's settings gives -1
        /// here while Unity gives its number.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(builtin, layerName);
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public static int defaultSolverIterations { get; set; } = 6;

        /// <summary>
        /// A layerMask of -1 also hits objects on the Ignore Raycast layer, whereas Unity's
        /// default, Physics.DefaultRaycastLayers, leaves that layer out; Linecast below has the
        /// same difference.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -1) =>
            Cast(origin, direction, maxDistance, layerMask, null, out hitInfo);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) =>
            Cast(start, end - start, (end - start).magnitude, -1, null, out hitInfo);

        /// <summary>The nearest enabled box along the ray, skipping those under the ignored root.</summary>
        internal static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, Transform ignoredRoot, out RaycastHit hitInfo)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude == 0) return false;
            bool found = false;
            foreach (var box in Engine.Scripts<BoxCollider>())
            {
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0 || box.transform.root == ignoredRoot) continue;
                if (box.Intersect(origin, d, out float distance, out Vector3 normal) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { point = origin + d * distance, normal = normal, distance = distance, collider = box };
                }
            }
            return found;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>Slab test against the box, axis-aligned in world space.</summary>
        internal bool Intersect(Vector3 origin, Vector3 d, out float distance, out Vector3 normal)
        {
            // The transform's rotation moves the centre but never turns the box, unlike Unity's
            // BoxCollider, which turns with its transform.
            Vector3 c = transform.TransformPoint(center), half = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z }, lo = { c.x - half.x, c.y - half.y, c.z - half.z }, hi = { c.x + half.x, c.y + half.y, c.z + half.z };
            float tNear = 0, tFar = float.MaxValue;
            int axis = -1;
            float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { distance = 0; normal = default; return false; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
                float s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > tNear) { tNear = t1; axis = i; sign = s; }
                tFar = Math.Min(tFar, t2);
                if (tNear > tFar) { distance = 0; normal = default; return false; }
            }
            distance = tNear;
            // A ray that starts inside a box does not see it, as in Unity.
            if (axis < 0) { normal = default; return false; }
            normal = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
            return true;
        }
    }

    [Serializable]
    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    [Serializable]
    public struct WheelFrictionCurve
    {
        public float extremumSlip, extremumValue, asymptoteSlip, asymptoteValue, stiffness;
    }

    public struct WheelHit
    {
        public Vector3 point;
        public Collider collider;
        public float sidewaysSlip;
    }

    /// <summary>Grounded when a ray down from it meets a box of another object within radius + suspensionDistance.</summary>
    public class WheelCollider : Collider
    {
        public float mass = 20, radius = 0.5f, suspensionDistance = 0.3f, forceAppPointDistance;
        public Vector3 center;
        public JointSpring suspensionSpring;
        public WheelFrictionCurve forwardFriction, sidewaysFriction;
        public float motorTorque, brakeTorque, steerAngle, rpm;

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = default;
            // Casts straight down in world space, whereas Unity's wheel casts along the wheel's
            // own down axis, so a tilted body gives other results.
            if (!Physics.Cast(transform.TransformPoint(center), Vector3.down, radius + suspensionDistance, -1, transform.root, out var ray)) return false;
            // sidewaysSlip is always left at 0; Unity sets it from the wheel's sideways slip.
            hit = new WheelHit { point = ray.point, collider = ray.collider };
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public bool useGravity = true, freezeRotation;
        public Vector3 velocity, angularVelocity, centerOfMass;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        [NonSerialized] Vector3 force;

        public void AddForce(Vector3 f) => force += f;

        /// <summary>Forces, then each grounded wheel drives and brakes along the body's forward.</summary>
        internal void Step(float dt)
        {
            Vector3 forward = transform.forward;
            float drive = 0, brake = 0;
            var grounded = GetComponentsInChildren<WheelCollider>().Where(w => w.enabled && w.GetGroundHit(out _)).ToArray();
            foreach (var w in grounded)
            {
                drive += w.motorTorque / w.radius;
                brake += w.brakeTorque / w.radius;
            }
            velocity += (force + forward * drive) / mass * dt;
            force = Vector3.zero;
            float along = Vector3.Dot(velocity, forward);
            float slowed = Mathf.MoveTowards(along, 0, brake / mass * dt);
            velocity += forward * (slowed - along);
            if (grounded.Length > 0) velocity.y = Math.Max(velocity.y, 0);
            else if (useGravity) velocity += Vector3.down * 9.81f * dt;
            transform.position += velocity * dt;
            foreach (var w in grounded) w.rpm = Vector3.Dot(velocity, forward) / (2 * (float)Math.PI * w.radius) * 60;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    /// <summary>Made by the host when it delivers OnCollisionEnter.</summary>
    public class Collision
    {
        public Collision(GameObject other, Vector3 relativeVelocity, Vector3 point)
        {
            gameObject = other;
            this.relativeVelocity = relativeVelocity;
            contacts = new[] { new ContactPoint { point = point } };
        }

        public GameObject gameObject { get; }
        public Vector3 relativeVelocity { get; }
        public ContactPoint[] contacts { get; }
    }
}
