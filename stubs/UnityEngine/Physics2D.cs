// Stand-in for UnityEngine's 2D physics (Rigidbody2D, Collider2D, BoxCollider2D, Physics2D): bodies are
// integrated each fixed step under gravity, boxes are axis-aligned in world space, and triggers send
// OnTriggerEnter2D/OnTriggerExit2D to both sides. No contact solving.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public class Rigidbody2D : Component
    {
        public float mass = 1;
        public float gravityScale = 1;
        private Vector2 velocity;

        public Vector2 linearVelocity { get => velocity; set => velocity = value; }
        public float linearVelocityX { get => velocity.x; set => velocity.x = value; }
        public float linearVelocityY { get => velocity.y; set => velocity.y = value; }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            velocity += force * ((mode == ForceMode2D.Impulse ? 1 : Time.fixedDeltaTime) / mass);
        }

        internal void Integrate(float dt)
        {
            velocity += Physics2D.gravity * (gravityScale * dt);
            transform.position += (Vector3)(velocity * dt);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.TryGetComponent(out Rigidbody2D body))
                        return body;
                return null;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        public override Bounds bounds
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                Vector3 center = transform.position + Vector3.Scale(scale, offset);
                return new Bounds(new Vector3(center.x, center.y), new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)));
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        private static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        private static IEnumerable<Collider2D> Colliders(int layerMask) =>
            EngineHost.Live.Where(g => ((1 << g.layer) & layerMask) != 0).SelectMany(g => g.components).OfType<Collider2D>().Where(c => c.enabled);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = new RaycastHit2D { distance = float.MaxValue };
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                float near = 0, far = distance;
                if (Slab(origin.x, dir.x, b.min.x, b.max.x, ref near, ref far) && Slab(origin.y, dir.y, b.min.y, b.max.y, ref near, ref far) && near < best.distance)
                    best = new RaycastHit2D { collider = c, distance = near };
            }
            return best.collider == null ? new RaycastHit2D() : best;
        }

        private static bool Slab(float origin, float dir, float min, float max, ref float near, ref float far)
        {
            if (Math.Abs(dir) < 1e-6f)
                return origin >= min && origin <= max;
            float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Colliders(layerMask).Where(c =>
            {
                Bounds b = c.bounds;
                float dx = Math.Max(b.min.x - point.x, Math.Max(0, point.x - b.max.x));
                float dy = Math.Max(b.min.y - point.y, Math.Max(0, point.y - b.max.y));
                return dx * dx + dy * dy <= radius * radius;
            }).ToArray();
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody2D body in EngineHost.Live.SelectMany(g => g.components).OfType<Rigidbody2D>().ToArray())
                body.Integrate(dt);

            Collider2D[] all = Colliders(~0).ToArray();
            Rigidbody2D[] bodies = all.Select(c => c.attachedRigidbody).ToArray();
            Bounds[] boxes = all.Select(c => c.bounds).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                    if ((all[i].isTrigger || all[j].isTrigger) && (bodies[i] != null || bodies[j] != null) && bodies[i] != bodies[j] && Overlap(boxes[i], boxes[j]))
                        now.Add((all[i], all[j]));
            // Only enter and exit messages are sent; OnTriggerStay2D, which Unity sends on each
            // step while a pair keeps touching, is never sent here.
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToArray())
                Send("OnTriggerEnter2D", pair);
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToArray())
                Send("OnTriggerExit2D", pair);
            touching.Clear();
            touching.UnionWith(now);
        }

        /// <summary>Ends the touches of destroyed colliders, telling the side that is left.</summary>
        internal static void Forget(bool all)
        {
            foreach (var pair in touching.Where(p => all || !p.Item1 || !p.Item2).ToArray())
            {
                touching.Remove(pair);
                if (!all)
                    Send("OnTriggerExit2D", pair);
            }
        }

        private static bool Overlap(Bounds a, Bounds b) =>
            a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;

        private static void Send(string message, (Collider2D a, Collider2D b) pair)
        {
            if (pair.a)
                foreach (MonoBehaviour script in pair.a.gameObject.components.OfType<MonoBehaviour>().ToArray())
                    EngineHost.Send(script, message, pair.b);
            if (pair.b)
                foreach (MonoBehaviour script in pair.b.gameObject.components.OfType<MonoBehaviour>().ToArray())
                    EngineHost.Send(script, message, pair.a);
        }
    }
}
