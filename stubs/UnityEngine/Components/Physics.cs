// Stand-in of the Unity engine for headless runs: colliders, rigidbodies, cloth and raycasts as plain state (no physics is simulated, rays hit nothing).
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2,
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
    }

    /// <summary>
    /// Every raycast misses and RaycastAll gives an empty array in this stub, unlike Unity, which
    /// tests rays against the colliders in the scene.
    /// </summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => new RaycastHit[0];
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>World-space bounding box.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // The world-space box around a local box (centre, half size) under the transform's rotation and scale.
        internal Bounds WorldBox(Vector3 center, Vector3 halfSize)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale, r = t.right, u = t.up, f = t.forward;
            float ex = Math.Abs(s.x * halfSize.x), ey = Math.Abs(s.y * halfSize.y), ez = Math.Abs(s.z * halfSize.z);
            var extents = new Vector3(
                Math.Abs(r.x) * ex + Math.Abs(u.x) * ey + Math.Abs(f.x) * ez,
                Math.Abs(r.y) * ex + Math.Abs(u.y) * ey + Math.Abs(f.y) * ez,
                Math.Abs(r.z) * ex + Math.Abs(u.z) * ey + Math.Abs(f.z) * ez);
            return new Bounds(t.TransformPoint(center), extents * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => WorldBox(center, size * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
            }
        }
    }

    /// <summary>A body that is never simulated: forces change its velocities as one physics step would, MovePosition moves it.</summary>
    public class Rigidbody : Component
    {
        [field: NonSerialized] public Vector3 velocity { get; set; }
        [field: NonSerialized] public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;

        static Vector3 Change(Vector3 v, ForceMode mode, float mass)
        {
            switch (mode)
            {
                case ForceMode.Impulse: return v / mass;
                case ForceMode.VelocityChange: return v;
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                default: return v * Time.fixedDeltaTime / mass;
            }
        }

        /// <summary>
        /// The velocity changes at once in this stub, whereas Unity applies an added force during
        /// the next physics step, so it cannot be read back right away there.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) => velocity += Change(force, mode, mass);

        // Inertia taken as the mass.
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += Change(torque, mode, mass);

        /// <summary>
        /// The transform moves at once in this stub, whereas Unity moves the body during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public class Cloth : Component
    {
        public Vector3 externalAcceleration { get; set; }
        public Vector3 randomAcceleration { get; set; }
    }
}
