// Stand-in for the Unity engine's 2D physics (colliders, rigidbodies, Physics2D queries), written for this project
// from its callers. Bodies move by their velocity and gravity each frame, and contacts are the overlaps of the
// colliders' bounds, reported as trigger and collision messages; there is no collision response (nothing bounces).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness { get; set; }
        public float friction { get; set; } = 0.4f;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
        internal readonly HashSet<Collider2D> Ignored = new HashSet<Collider2D>();
        internal virtual Vector2 LocalSize { get { return Vector2.one; } }
        public Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.Scale(transform.lossyScale, LocalSize);
                return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0f));
            }
        }
        public bool OverlapPoint(Vector2 point) { return bounds.Contains(new Vector3(point.x, point.y, bounds.center.z)); }
        public bool IsTouching(Collider2D other)
        {
            if (other == null || Ignored.Contains(other) || !isActiveAndEnabled || !other.isActiveAndEnabled) return false;
            Bounds a = bounds, b = other.bounds;
            return a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 LocalSize { get { return size; } }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector2 LocalSize { get { return new Vector2(radius * 2f, radius * 2f); } }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];
        internal override Vector2 LocalSize
        {
            get
            {
                if (points.Length == 0) return Vector2.one;
                return new Vector2(points.Max(p => p.x) - points.Min(p => p.x), points.Max(p => p.y) - points.Min(p => p.y));
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float drag { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public Vector2 position { get { return transform.position; } set { transform.position = value; } }
        /// <summary>A force changes the velocity at once (impulse) or over one step (force), as the engine would.</summary>
        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }
        public void MovePosition(Vector2 position) { transform.position = position; }
        public bool IsTouching(Collider2D collider)
        {
            foreach (Collider2D own in GetComponentsInChildren<Collider2D>()) if (own.IsTouching(collider)) return true;
            return false;
        }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        private static HashSet<(Collider2D, Collider2D)> _contacts = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>One physics step of the frame loop: moves the bodies, then sends the contact messages.</summary>
        internal static void Simulate(float deltaTime)
        {
            foreach (Rigidbody2D body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (!body.simulated || body.bodyType == RigidbodyType2D.Static) continue;
                if (!body.isKinematic && body.bodyType == RigidbodyType2D.Dynamic)
                    body.velocity = (body.velocity + gravity * body.gravityScale * deltaTime) * (1f / (1f + body.drag * deltaTime));
                body.transform.position += (Vector3)(body.velocity * deltaTime);
            }
            Collider2D[] colliders = Colliders().ToArray();
            HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D bodyA = a.attachedRigidbody, bodyB = b.attachedRigidbody;
                    if ((bodyA == null && bodyB == null) || bodyA == bodyB || !a.IsTouching(b)) continue;
                    contacts.Add((a, b));
                    Send(a, b, _contacts.Contains((a, b)) ? "Stay2D" : "Enter2D");
                }
            foreach ((Collider2D a, Collider2D b) in _contacts)
                if (!contacts.Contains((a, b)) && a != null && b != null) Send(a, b, "Exit2D");
            _contacts = contacts;
        }

        private static void Send(Collider2D a, Collider2D b, string phase)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            Deliver(a, trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger ? (object)b : new Collision2D { collider = b, otherCollider = a });
            Deliver(b, trigger ? "OnTrigger" + phase : "OnCollision" + phase, trigger ? (object)a : new Collision2D { collider = a, otherCollider = b });
        }

        private static void Deliver(Collider2D to, string message, object argument)
        {
            if (to == null || !to.isActiveAndEnabled) return;
            foreach (MonoBehaviour behaviour in to.GetComponents<MonoBehaviour>())
                if (behaviour.isActiveAndEnabled) Engine.CallMessage(behaviour, message, argument);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { IgnoreCollision(collider1, collider2, true); }
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (ignore) { collider1.Ignored.Add(collider2); collider2.Ignored.Add(collider1); }
            else { collider1.Ignored.Remove(collider2); collider2.Ignored.Remove(collider1); }
        }

        private static IEnumerable<Collider2D> Colliders()
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.isActiveAndEnabled);
        }

        public static Collider2D OverlapPoint(Vector2 point) { return Colliders().FirstOrDefault(c => c.OverlapPoint(point)); }

        /// <summary>Marches along the ray and reports the first collider whose bounds it enters.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, 1000f); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            return CircleCast(origin, 0f, direction, distance);
        }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            Vector2 d = direction.normalized;
            const float step = 0.05f;
            Collider2D[] all = Colliders().ToArray();
            for (float t = 0f; t <= distance; t += step)
            {
                Vector2 p = origin + d * t;
                foreach (Collider2D c in all)
                {
                    Bounds b = c.bounds;
                    if (p.x >= b.min.x - radius && p.x <= b.max.x + radius && p.y >= b.min.y - radius && p.y <= b.max.y + radius)
                        return new RaycastHit2D { collider = c, point = p, distance = t };
                }
            }
            return new RaycastHit2D();
        }
    }
}
