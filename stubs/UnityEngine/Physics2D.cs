// Stand-in for the Unity engine (UnityEngine): 2D physics. Nothing moves by itself: AddForce only
// sets the velocity. Raycasts see boxes and circles; each fixed step reports trigger overlaps that
// begin, as Unity does, to both colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        /// <summary>
        /// Unlike Unity, where AddForce adds the force, divided by mass over the step, to the
        /// current velocity, this stub overwrites the velocity with the force vector as given.
        /// </summary>
        public void AddForce(Vector2 force) => velocity = force;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Vector2 Center => transform.TransformPoint(offset);
        /// <summary>Half the box's world size, or the circle's world radius in x.</summary>
        internal virtual Vector2 Extents => Vector2.zero;
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override Vector2 Extents
        {
            get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(size.x * s.x) / 2, Math.Abs(size.y * s.y) / 2); }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Vector2 Extents
        {
            get { Vector3 s = transform.lossyScale; float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); return new Vector2(r, r); }
        }
    }

    public class Collision2D
    {
        public Collider2D collider;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point, normal;
        public float distance;
        public Transform transform => collider == null ? null : collider.transform;
    }

    public static class Physics2D
    {
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Engine.components.OfType<Collider2D>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0))
                if (Cast(c, origin, d, out float t, out Vector2 n) && t <= distance)
                    hits.Add(new RaycastHit2D { collider = c, point = origin + d * t, normal = n, distance = t });
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool Cast(Collider2D c, Vector2 o, Vector2 d, out float t, out Vector2 n)
        {
            Vector2 center = c.Center, e = c.Extents;
            t = 0;
            n = -d;
            if (c is CircleCollider2D)
            {
                Vector2 m = o - center;
                float b = m.x * d.x + m.y * d.y, k = m.x * m.x + m.y * m.y - e.x * e.x;
                if (k <= 0) return true;
                float disc = b * b - k;
                if (b > 0 || disc < 0) return false;
                t = -b - (float)Math.Sqrt(disc);
                n = (o + d * t - center).normalized;
                return true;
            }
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector2 normal = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y, lo = (axis == 0 ? center.x : center.y) - (axis == 0 ? e.x : e.y), hi = lo + 2 * (axis == 0 ? e.x : e.y);
                if (Math.Abs(da) < 1e-9f)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin)
                {
                    tmin = t1;
                    normal = axis == 0 ? new Vector2(-Math.Sign(da), 0) : new Vector2(0, -Math.Sign(da));
                }
                tmax = Math.Min(tmax, t2);
            }
            if (tmin > tmax || tmax < 0) return false;
            if (tmin > 0) { t = tmin; n = normal; }
            return true;
        }

        static bool Overlap(Collider2D a, Collider2D b)
        {
            Vector2 ca = a.Center, cb = b.Center, ea = a.Extents, eb = b.Extents;
            if (a is CircleCollider2D && b is CircleCollider2D)
                return (ca - cb).magnitude < ea.x + eb.x;
            if (a is CircleCollider2D || b is CircleCollider2D)
            {
                if (b is CircleCollider2D) (ca, cb, ea, eb) = (cb, ca, eb, ea);
                Vector2 closest = new Vector2(Math.Clamp(ca.x, cb.x - eb.x, cb.x + eb.x), Math.Clamp(ca.y, cb.y - eb.y, cb.y + eb.y));
                return (ca - closest).magnitude < ea.x;
            }
            return Math.Abs(ca.x - cb.x) < ea.x + eb.x && Math.Abs(ca.y - cb.y) < ea.y + eb.y;
        }

        static bool Body(Collider2D c) => c.GetComponent<Rigidbody2D>() != null;

        /// <summary>One fixed step: trigger overlaps that begin are sent to both colliders, once.</summary>
        internal static void FixedStep()
        {
            // Only OnTriggerEnter2D is raised here. Unity also sends OnTriggerStay2D and
            // OnTriggerExit2D, and sends OnCollisionEnter2D with a Collision2D between non-trigger
            // colliders. This stub never sends any of those.
            var live = Engine.components.OfType<Collider2D>().Where(c => c.Live).ToList();
            var triggers = live.Where(c => c.isTrigger).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var begun = new List<(Collider2D, Collider2D)>();
            foreach (Collider2D t in triggers)
                foreach (Collider2D o in live)
                {
                    if (o == t || (o.isTrigger && triggers.IndexOf(o) < triggers.IndexOf(t)) || !(Body(t) || Body(o)) || !Overlap(t, o)) continue;
                    now.Add((t, o));
                    if (!touching.Contains((t, o))) begun.Add((t, o));
                }
            touching.Clear();
            touching.UnionWith(now);
            foreach (var (t, o) in begun)
            {
                if (!t.Live || !o.Live) continue;
                foreach (Component c in t.gameObject.components.ToList()) Engine.Send(c, "OnTriggerEnter2D", o);
                foreach (Component c in o.gameObject.components.ToList()) Engine.Send(c, "OnTriggerEnter2D", t);
            }
        }

        /// <summary>Pairs with a collider in these objects start over (null: every pair).</summary>
        internal static void Forget(HashSet<GameObject> tree) =>
            touching.RemoveWhere(p => tree == null || tree.Contains(p.Item1.gameObject) || tree.Contains(p.Item2.gameObject));
    }
}
