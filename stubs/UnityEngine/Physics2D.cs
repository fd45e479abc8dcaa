// Stand-in for the Unity engine's 2D physics (colliders, rigidbodies, Physics2D queries), written for this project
// from its callers. Each fixed step bodies move by their velocity and gravity, and contacts are the overlaps of the
// colliders' bounds, reported as trigger and collision messages; a new collision with a dynamic body bounces it
// (restitution and masses along the shortest way out of the overlap; no friction or rotation), and a lasting one keeps
// it out (a body resting on a floor stays on it).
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
                // Rotation is left out of the size, so a rotated collider keeps its unrotated
                // extent and a circle or polygon counts as its box; Unity's bounds enclose the
                // rotated shape.
                Vector3 s = Vector3.Scale(transform.lossyScale, LocalSize);
                return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 0f));
            }
        }
        public bool OverlapPoint(Vector2 point) { return bounds.Contains(new Vector3(point.x, point.y, bounds.center.z)); }
        public bool IsTouching(Collider2D other)
        {
            // The overlap is measured now, from the current bounds, whereas Unity answers from the
            // contacts found in the last physics step.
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
        /// <summary>
        /// isKinematic and bodyType are separate properties here, whereas in Unity setting one
        /// changes the other.
        /// </summary>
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
        /// <summary>
        /// The body is moved at once, whereas Unity carries out MovePosition during the next
        /// physics step.
        /// </summary>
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

        /// <summary>One physics step, after each fixed update: moves the bodies, then bounces and sends the contact messages.</summary>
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
                    bool entered = !_contacts.Contains((a, b));
                    if (!a.isTrigger && !b.isTrigger) Bounce(a, b, entered);
                    Send(a, b, entered ? "Enter2D" : "Stay2D");
                }
            foreach ((Collider2D a, Collider2D b) in _contacts)
                if (!contacts.Contains((a, b)) && a != null && b != null) Send(a, b, "Exit2D");
            _contacts = contacts;
        }

        private static bool IsDynamic(Rigidbody2D body)
        {
            return body != null && body.simulated && !body.isKinematic && body.bodyType == RigidbodyType2D.Dynamic;
        }

        /// <summary>Pushes the bodies apart along the shortest way out of the overlap and takes away their closing speed:
        /// a new contact exchanges the impulse of a restitution collision, a lasting one (resting) none.</summary>
        private static void Bounce(Collider2D a, Collider2D b, bool entered)
        {
            Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            float ia = IsDynamic(ra) ? 1f / ra.mass : 0f, ib = IsDynamic(rb) ? 1f / rb.mass : 0f;
            if (ia + ib == 0f) return;
            Bounds ba = a.bounds, bb = b.bounds;
            // how far a moves out of b by each side: right, left, up, down
            float[] exits = { bb.max.x - ba.min.x, ba.max.x - bb.min.x, bb.max.y - ba.min.y, ba.max.y - bb.min.y };
            Vector2[] normals = { Vector2.right, Vector2.left, Vector2.up, Vector2.down };
            int side = 0;
            for (int i = 1; i < exits.Length; i++) if (exits[i] < exits[side]) side = i;
            Vector2 n = normals[side];
            float depth = exits[side];
            if (ia > 0f) ra.transform.position += (Vector3)(n * depth * ia / (ia + ib));
            if (ib > 0f) rb.transform.position -= (Vector3)(n * depth * ib / (ia + ib));
            Vector2 va = ra != null ? ra.velocity : Vector2.zero, vb = rb != null ? rb.velocity : Vector2.zero;
            float closing = Vector2.Dot(va - vb, n);
            if (closing >= 0f) return;
            float e = !entered ? 0f : Mathf.Max(a.sharedMaterial != null ? a.sharedMaterial.bounciness : 0f, b.sharedMaterial != null ? b.sharedMaterial.bounciness : 0f);
            float impulse = -(1f + e) * closing / (ia + ib);
            if (ia > 0f) ra.velocity = va + n * impulse * ia;
            if (ib > 0f) rb.velocity = vb - n * impulse * ib;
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
            return Object.FindObjectsOfType<Collider2D>();
        }

        public static Collider2D OverlapPoint(Vector2 point) { return Colliders().FirstOrDefault(c => c.OverlapPoint(point)); }

        /// <summary>Marches along the ray and reports the first collider whose bounds it enters.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, 1000f); }
        /// <summary>
        /// Without a distance the ray stops at 1000 units, whereas Unity's default distance is
        /// infinite.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            return CircleCast(origin, 0f, direction, distance);
        }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction)
        {
            return CircleCast(origin, radius, direction, Mathf.Infinity);
        }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            Vector2 d = direction.normalized;
            const float step = 0.05f;
            Collider2D[] all = Colliders().ToArray();
            // Past the farthest corner of every collider nothing more can be met: an endless cast stops there.
            float reach = radius;
            foreach (Collider2D c in all)
            {
                Bounds b = c.bounds;
                reach = Mathf.Max(reach, radius + Mathf.Max(Mathf.Abs(b.min.x - origin.x), Mathf.Abs(b.max.x - origin.x))
                    + Mathf.Max(Mathf.Abs(b.min.y - origin.y), Mathf.Abs(b.max.y - origin.y)));
            }
            distance = Mathf.Min(distance, reach);
            for (float t = 0f; t <= distance; t += step)
            {
                Vector2 p = origin + d * t;
                foreach (Collider2D c in all)
                {
                    Bounds b = c.bounds;
                    // The point is the first marched point inside, up to one step past the
                    // surface, and for a circle it is the centre; distance is a multiple of step.
                    // Unity reports the contact on the collider's surface.
                    if (p.x >= b.min.x - radius && p.x <= b.max.x + radius && p.y >= b.min.y - radius && p.y <= b.max.y + radius)
                        return new RaycastHit2D { collider = c, point = p, distance = t };
                }
            }
            return new RaycastHit2D();
        }
    }
}
