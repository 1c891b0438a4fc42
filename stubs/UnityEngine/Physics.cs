// Stand-in for the Unity engine: box colliders, raycasts against their oriented boxes, and rigid
// bodies that move by their velocity and are pushed out of what they overlap.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool isTrigger { get; set; }

        public Bounds bounds { get { return WorldBounds(); } }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        internal virtual bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }

        public BoxCollider() { size = Vector3.one; }

        /// <summary>The world axis-aligned bounds of the oriented box.</summary>
        internal override Bounds WorldBounds()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 half = size * 0.5f;
            var result = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                result.Encapsulate(m.MultiplyPoint3x4(center + corner));
            }

            return result;
        }

        /// <summary>Slab test in the box's local space; a ray starting inside the box does not hit it.</summary>
        internal override bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 origin = toLocal.MultiplyPoint3x4(ray.origin) - center;
            Vector3 direction = toLocal.MultiplyVector(ray.direction);
            Vector3 half = size * 0.5f;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            for (int a = 0; a < 3; a++)
            {
                float o = a == 0 ? origin.x : a == 1 ? origin.y : origin.z;
                float d = a == 0 ? direction.x : a == 1 ? direction.y : direction.z;
                float h = a == 0 ? half.x : a == 1 ? half.y : half.z;
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < -h || o > h)
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (-h - o) / d, t2 = (h - o) / d;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }

                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = a;
                }

                tMax = Math.Min(tMax, t2);
            }

            if (tMin > tMax || tMin < 0f || axis < 0)
            {
                return false;
            }

            Vector3 localPoint = origin + direction * tMin;
            var localNormal = new Vector3(axis == 0 ? Math.Sign(localPoint.x) : 0, axis == 1 ? Math.Sign(localPoint.y) : 0, axis == 2 ? Math.Sign(localPoint.z) : 0);
            Vector3 point = transform.TransformPoint(localPoint + center);
            float distance = Vector3.Distance(ray.origin, point);
            if (distance > maxDistance)
            {
                return false;
            }

            hit = new RaycastHit { point = point, normal = transform.TransformDirection(localNormal).normalized, distance = distance, collider = this };
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public ContactPoint[] contacts { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Rigidbody : Component
    {
        [NonSerialized] internal Vector3 _force;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; }
        public bool isKinematic { get; set; }

        public Rigidbody() { mass = 1f; }

        /// <summary>A force, applied as acceleration force / mass over the next physics step.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            // The mode is ignored, so every call acts as ForceMode.Force. In Unity, Impulse and
            // VelocityChange change velocity at once, and Acceleration disregards mass.
            _force += force;
        }
    }

    public static class Physics
    {
        static readonly HashSet<KeyValuePair<Collider, Collider>> _ignored = new HashSet<KeyValuePair<Collider, Collider>>();
        static readonly HashSet<KeyValuePair<Collider, Collider>> _contacts = new HashSet<KeyValuePair<Collider, Collider>>();
        static readonly HashSet<int> _ignoredLayers = new HashSet<int>();

        public static Vector3 gravity { get; set; }

        static Physics() { Reset(); }

        internal static void Reset()
        {
            gravity = new Vector3(0, -9.81f, 0);
            _ignored.Clear();
            _contacts.Clear();
            _ignoredLayers.Clear();
        }

        static IEnumerable<Collider> LiveColliders()
        {
            return Host.LiveObjects.Where(go => go.IsLive && go.activeInHierarchy).SelectMany(go => go._components.OfType<Collider>()).Where(c => !c._destroyed);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider collider in LiveColliders())
            {
                RaycastHit hit;
                if ((layerMask & (1 << collider.gameObject.layer)) != 0 && collider.Raycast(ray, maxDistance, out hit))
                {
                    hits.Add(hit);
                }
            }

            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
        }

        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (a == null || b == null)
            {
                return;
            }

            if (ignore)
            {
                _ignored.Add(Pair(a, b));
            }
            else
            {
                _ignored.Remove(Pair(a, b));
            }
        }

        /// <summary>The project's layer collision matrix: bodies on the two layers pass through each other.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _ignoredLayers.Add(LayerPair(layer1, layer2));
            }
            else
            {
                _ignoredLayers.Remove(LayerPair(layer1, layer2));
            }
        }

        static int LayerPair(int a, int b)
        {
            return Math.Min(a, b) * 32 + Math.Max(a, b);
        }

        static KeyValuePair<Collider, Collider> Pair(Collider a, Collider b)
        {
            return a.GetHashCode() < b.GetHashCode() ? new KeyValuePair<Collider, Collider>(a, b) : new KeyValuePair<Collider, Collider>(b, a);
        }

        /// <summary>
        /// Moves each non-kinematic body by its velocity, then pushes it out of the non-trigger colliders
        /// it overlaps (but for ignored pairs of colliders or layers) along the shallowest axis, taking
        /// out the velocity into them, and sends OnCollisionEnter to both objects on the first step of
        /// a contact.
        /// </summary>
        internal static void Step(float dt)
        {
            // Trigger colliders are left out of the step entirely, so nothing sends
            // OnTriggerEnter, which Unity sends when a rigidbody meets a trigger.
            Collider[] colliders = LiveColliders().Where(c => !c.isTrigger).ToArray();
            Dictionary<Collider, Rigidbody> bodies = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            var touching = new HashSet<KeyValuePair<Collider, Collider>>();
            var enters = new List<Tuple<Collider, Collider, Vector3>>();
            foreach (Rigidbody body in Host.LiveObjects.Where(go => go.activeInHierarchy).SelectMany(go => go._components.OfType<Rigidbody>()).ToArray())
            {
                if (body._destroyed || body.isKinematic)
                {
                    body._force = Vector3.zero;
                    continue;
                }

                // Only added forces change velocity: Physics.gravity is never applied and
                // angularVelocity never turns the body. Unity pulls bodies that have useGravity
                // set, as they do by default, and rotates them.
                body.velocity += body._force / body.mass * dt;
                body._force = Vector3.zero;
                body.transform.position += body.velocity * dt;

                foreach (Collider own in colliders.Where(c => bodies[c] == body))
                {
                    foreach (Collider other in colliders)
                    {
                        if (bodies[other] == body || _ignored.Contains(Pair(own, other)) || _ignoredLayers.Contains(LayerPair(own.gameObject.layer, other.gameObject.layer)))
                        {
                            continue;
                        }

                        // Overlap and push-out use the world axis-aligned bounds, so a rotated box
                        // collides as the larger box that encloses it. Unity collides the oriented
                        // shapes themselves.
                        Bounds a = own.bounds, b = other.bounds;
                        if (!a.Intersects(b))
                        {
                            continue;
                        }

                        Vector3 push = PushOut(a, b);
                        if (push == Vector3.zero)
                        {
                            continue;
                        }

                        body.transform.position += push;
                        Vector3 normal = push.normalized;
                        float into = Vector3.Dot(body.velocity, normal);
                        if (into < 0f)
                        {
                            body.velocity -= normal * into;
                        }

                        KeyValuePair<Collider, Collider> pair = Pair(own, other);
                        touching.Add(pair);
                        if (!_contacts.Contains(pair))
                        {
                            enters.Add(Tuple.Create(own, other, normal));
                        }
                    }
                }
            }

            _contacts.Clear();
            _contacts.UnionWith(touching);
            foreach (Tuple<Collider, Collider, Vector3> enter in enters)
            {
                Vector3 point = enter.Item1.bounds.center - Vector3.Scale(enter.Item3, enter.Item1.bounds.extents);
                SendCollision(enter.Item1, enter.Item2, point, enter.Item3);
                SendCollision(enter.Item2, enter.Item1, point, -enter.Item3);
            }
        }

        static Vector3 PushOut(Bounds a, Bounds b)
        {
            float right = b.max.x - a.min.x, left = a.max.x - b.min.x;
            float upward = b.max.y - a.min.y, downward = a.max.y - b.min.y;
            float forward = b.max.z - a.min.z, backward = a.max.z - b.min.z;
            float x = right < left ? right : -left;
            float y = upward < downward ? upward : -downward;
            float z = forward < backward ? forward : -backward;
            float ax = Math.Abs(x), ay = Math.Abs(y), az = Math.Abs(z);
            if (ay <= ax && ay <= az)
            {
                return new Vector3(0, y, 0);
            }

            return ax <= az ? new Vector3(x, 0, 0) : new Vector3(0, 0, z);
        }

        static void SendCollision(Collider to, Collider other, Vector3 point, Vector3 normal)
        {
            if (to._destroyed)
            {
                return;
            }

            var collision = new Collision { collider = other, contacts = new[] { new ContactPoint { point = point, normal = normal } } };
            // Only the first step of a contact is reported. Unity also sends OnCollisionStay while
            // the colliders touch and OnCollisionExit when the contact ends.
            to.gameObject.SendMessage("OnCollisionEnter", collision, SendMessageOptions.DontRequireReceiver);
        }
    }
}
