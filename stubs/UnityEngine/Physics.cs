// Stand-in for the Unity engine's physics: box, sphere and character-capsule colliders, Raycast
// with layer masks and trigger choice, OverlapSphere, IgnoreCollision, CharacterController.Move
// with ground and ceiling flags, Rigidbody velocity with OnCollisionEnter, and trigger
// enter/stay/exit messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collision
    {
        public Collider collider;
    }

    public class ControllerColliderHit
    {
        public Collider collider;
        public Vector3 normal, point;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;

        internal bool Live => enabled && !destroyed && !gameObject.destroyed && gameObject.activeInHierarchy && !gameObject.isPrefab;

        /// <summary>The nearest point of the shape to p, and whether p is inside it.</summary>
        internal abstract Vector3 Closest(Vector3 p, out bool inside);

        internal virtual bool Raycast(Vector3 origin, Vector3 dir, float max, out float dist, out Vector3 normal)
        {
            dist = 0f;
            normal = Vector3.zero;
            Closest(origin, out bool inside);
            if (inside) return false;
            // March along the ray towards the surface: the distance to the shape is a safe step.
            float t = 0f;
            for (int i = 0; i < 200 && t <= max; i++)
            {
                Vector3 p = origin + dir * t;
                Vector3 q = Closest(p, out bool inPoint);
                float d = (p - q).magnitude;
                if (d < 1e-3f || inPoint)
                {
                    dist = t;
                    normal = Normal(p);
                    return true;
                }
                t += d;
            }
            return false;
        }

        internal Vector3 Normal(Vector3 p)
        {
            const float e = 0.01f;
            Vector3 q = Closest(p, out bool inside);
            Vector3 n = (p - q);
            if (!inside && n.sqrMagnitude > 1e-8f) return n.normalized;
            // On or inside the surface: step back out along each axis to find the face.
            Vector3 best = Vector3.up;
            float bestDist = float.MaxValue;
            foreach (Vector3 axis in new[] { Vector3.up, Vector3.down, Vector3.right, -Vector3.right, Vector3.forward, -Vector3.forward })
            {
                Vector3 a = transform.rotation * axis;
                for (float s = e; s < 50f; s *= 1.5f)
                {
                    Closest(p + a * s, out bool stillInside);
                    if (!stillInside) { if (s < bestDist) { bestDist = s; best = a; } break; }
                }
            }
            return best;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override Vector3 Closest(Vector3 p, out bool inside)
        {
            Vector3 s = Vector3.Scale(transform.lossyScale, size) / 2f;
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.TransformPoint(center));
            Vector3 c = new Vector3(Mathf.Clamp(l.x, -s.x, s.x), Mathf.Clamp(l.y, -s.y, s.y), Mathf.Clamp(l.z, -s.z, s.z));
            inside = c == l;
            return transform.rotation * c + transform.TransformPoint(center);
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        /// <summary>
        /// Only the x scale counts here, while Unity sizes the sphere by the largest absolute scale
        /// on any axis.
        /// </summary>
        internal float WorldRadius => radius * Mathf.Abs(transform.lossyScale.x);

        internal override Vector3 Closest(Vector3 p, out bool inside)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 d = p - c;
            inside = d.magnitude <= WorldRadius;
            return inside ? p : c + d.normalized * WorldRadius;
        }
    }

    public class CharacterController : Collider
    {
        /// <summary>
        /// stepOffset is never read, so this controller does not climb steps as Unity's does.
        /// </summary>
        public float radius = 0.5f, height = 2f, stepOffset = 0.3f;
        public CollisionFlags collisionFlags { get; private set; }

        /// <summary>
        /// Unity's CharacterController starts with center at zero, but this stub starts it one unit
        /// up. With height 2 and radius 0.5, the capsule then spans from the object's position to
        /// two units above it.
        /// </summary>
        public CharacterController() { center = new Vector3(0, 1, 0); }

        internal (Vector3 a, Vector3 b) Segment()
        {
            Vector3 c = transform.position + center;
            float h = Mathf.Max(0f, height / 2f - radius);
            return (c + Vector3.down * h, c + Vector3.up * h);
        }

        internal override Vector3 Closest(Vector3 p, out bool inside)
        {
            var (a, b) = Segment();
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            Vector3 c = a + ab * t;
            Vector3 d = p - c;
            inside = d.magnitude <= radius;
            return inside ? p : c + d.normalized * radius;
        }

        static bool Inside(Collider c, Vector3 p)
        {
            c.Closest(p, out bool inside);
            return inside;
        }

        public CollisionFlags Move(Vector3 motion)
        {
            CollisionFlags flags = CollisionFlags.None;
            // Nothing is made or destroyed while the controller moves, so the solids are found once.
            List<Collider> solids = Physics.Solids(this);
            int steps = Math.Max(1, (int)Math.Ceiling(motion.magnitude / (radius * 0.5f)));
            for (int s = 0; s < steps; s++)
            {
                transform.position += motion / steps;
                if (!enabled) continue;
                for (int pass = 0; pass < 3; pass++)
                    foreach (Collider other in solids)
                    {
                        var (a, b) = Segment();
                        foreach (Vector3 sphere in new[] { a, (a + b) / 2f, b })
                        {
                            Vector3 q = other.Closest(sphere, out bool inside);
                            Vector3 d = sphere - q;
                            if (!inside && d.magnitude >= radius) continue;
                            Vector3 n = inside ? other.Normal(sphere) : d.normalized;
                            float push = radius - d.magnitude;
                            if (inside)
                            {
                                // Centre inside the shape: move out along the face normal.
                                float k = 0.01f;
                                while (k < 100f && Inside(other, sphere + n * k)) k *= 1.5f;
                                push = k + radius;
                            }
                            // On walkable ground (within the 45 degree slope limit) a downward move is pushed
                            // straight up, so standing on a slope does not slide down it.
                            if (motion.y < 0 && n.y >= 0.7071f)
                                transform.position += Vector3.up * (push / n.y + 1e-4f);
                            else
                                transform.position += n * (push + 1e-4f);
                            CollisionFlags f = n.y > 0.5f ? CollisionFlags.Below : n.y < -0.5f ? CollisionFlags.Above : CollisionFlags.Sides;
                            if ((flags & f) == 0)
                                Engine.SendToObject(gameObject, "OnControllerColliderHit", new ControllerColliderHit { collider = other, normal = n, point = q });
                            flags |= f;
                        }
                    }
            }
            // Resting on ground: a small probe below counts as touching it.
            if ((flags & CollisionFlags.Below) == 0 && enabled && motion.y <= 0)
            {
                Vector3 foot = Segment().a;
                foreach (Collider other in solids)
                    if ((other.Closest(foot, out _) - foot).magnitude < radius + 0.02f && other.Closest(foot, out _).y < foot.y - radius * 0.5f)
                        flags |= CollisionFlags.Below;
            }
            collisionFlags = flags;
            return flags;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // No mass is applied here, and Force, Acceleration and Impulse all scale by deltaTime.
            // In Unity, Impulse changes velocity at once by force over mass, and Force also
            // divides by mass.
            if (mode == ForceMode.VelocityChange) velocity += force;
            else velocity += force * Time.deltaTime;
        }
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(Collider, Collider)> colliding = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> All() => Engine.Find<Collider>().Where(c => c.Live);

        internal static bool Ignored(Collider a, Collider b) => ignored.Contains((a, b)) || ignored.Contains((b, a));

        internal static List<Collider> Solids(Collider self) =>
            All().Where(c => c != self && !c.isTrigger && !Ignored(self, c) && c.gameObject != self.gameObject).ToList();

        internal static void Forget(GameObject g)
        {
            touching.RemoveWhere(p => p.Item1.gameObject == g || p.Item2.gameObject == g);
            ignored.RemoveWhere(p => p.Item1.gameObject == g || p.Item2.gameObject == g);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignored.Add((collider1, collider2));
            else { ignored.Remove((collider1, collider2)); ignored.Remove((collider2, collider1)); }
        }

        /// <summary>Round shapes as spheres: the capsule as three along its segment, a box as its centre.</summary>
        static IEnumerable<(Vector3 centre, float radius)> Spheres(Collider c)
        {
            if (c is CharacterController cc)
            {
                var (a, b) = cc.Segment();
                return new[] { (a, cc.radius), ((a + b) / 2f, cc.radius), (b, cc.radius) };
            }
            // A box counts as a point at its centre here, so two boxes touch only when one centre
            // lies inside the other box. Unity tests the full shapes.
            return new[] { (c.transform.TransformPoint(c.center), c is SphereCollider s ? s.WorldRadius : 0f) };
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is BoxCollider) (a, b) = (b, a);
            return Spheres(a).Any(s => (b.Closest(s.centre, out bool inside) - s.centre).magnitude <= s.radius || inside);
        }

        internal static void Step()
        {
            foreach (Rigidbody rb in Engine.Find<Rigidbody>().ToList())
            {
                if (rb.destroyed) continue;
                // Bodies here only move by their velocity, with no gravity and no separation,
                // whereas Unity applies gravity by default and resolves contacts.
                rb.transform.position += rb.velocity * Time.deltaTime;
                Collider own = rb.GetComponent<Collider>();
                if (own == null || !own.Live || own.isTrigger) continue;
                foreach (Collider other in Solids(own))
                    if (Overlap(own, other) && colliding.Add((own, other)))
                    {
                        Engine.SendToObject(rb.gameObject, "OnCollisionEnter", new Collision { collider = other });
                        Engine.SendToObject(other.gameObject, "OnCollisionEnter", new Collision { collider = own });
                    }
            }
            colliding.RemoveWhere(p => p.Item1.destroyed || p.Item2.destroyed);

            List<Collider> all = All().ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider mover in all.Where(c => c is CharacterController || c.GetComponent<Rigidbody>() != null))
                foreach (Collider trigger in all)
                {
                    if (trigger == mover || !(trigger.isTrigger || mover.isTrigger) || trigger.gameObject == mover.gameObject) continue;
                    if (Ignored(trigger, mover) || !Overlap(mover, trigger)) continue;
                    now.Add((mover, trigger));
                }
            foreach (var (m, t) in now)
            {
                string msg = touching.Contains((m, t)) ? "OnTriggerStay" : "OnTriggerEnter";
                Engine.SendToObject(t.gameObject, msg, m);
                Engine.SendToObject(m.gameObject, msg, t);
            }
            foreach (var (m, t) in touching.Where(p => !now.Contains(p)).ToList())
            {
                if (!t.destroyed) Engine.SendToObject(t.gameObject, "OnTriggerExit", m);
                if (!m.destroyed) Engine.SendToObject(m.gameObject, "OnTriggerExit", t);
            }
            touching = now;
        }

        static bool Hits(Collider c, int mask, QueryTriggerInteraction q) =>
            ((1 << c.gameObject.layer) & mask) != 0 && (!c.isTrigger || q != QueryTriggerInteraction.Ignore);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            direction = direction.normalized;
            float best = float.MaxValue;
            foreach (Collider c in All().ToList())
            {
                if (!Hits(c, layerMask, queryTriggerInteraction)) continue;
                if (c.Raycast(origin, direction, maxDistance, out float d, out Vector3 n) && d <= maxDistance && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { point = origin + direction * d, normal = n, distance = d, collider = c };
                }
            }
            return best < float.MaxValue;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return All().Where(c => (c.Closest(position, out bool inside) - position).magnitude <= radius || inside).ToArray();
        }
    }
}
