// Stand-in for the Unity engine (UnityEngine): renderers, 2D colliders and rigidbodies, Physics2D
// point queries on BoxCollider2D bounds, Plane. Rigidbody2D only moves by its velocity
// (no collisions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed partial class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    // Sorting layers by name; ids are handed out in the order the names are first seen ("Default" is 0).
    public partial struct SortingLayer
    {
        static readonly List<string> s_Names = new List<string> { "Default" };

        /// <summary>
        /// An unknown name gets a new id here, appended after the names seen so far. Unity only
        /// knows the sorting layers defined in the project, and its ids are not list positions.
        /// </summary>
        public static int NameToID(string name)
        {
            lock (s_Names)
            {
                int i = s_Names.IndexOf(name ?? "Default");
                if (i < 0)
                {
                    s_Names.Add(name);
                    i = s_Names.Count - 1;
                }
                return i;
            }
        }

        public static string IDToName(int id)
        {
            lock (s_Names) return id >= 0 && id < s_Names.Count ? s_Names[id] : "";
        }
    }

    public partial class Collider2D : Behaviour
    {
        /// <summary>
        /// A collider type without its own override has zero-size bounds here, so OverlapPoint hits
        /// only its exact world position. In Unity, bounds always come from the collider's shape.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.TransformPoint(Vector2.zero), Vector3.zero); } }

        public bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        /// <summary>
        /// Offset and rotation are ignored: the box stays centred on the transform and keeps its
        /// unrotated extent. Unity's bounds instead enclose the rotated, offset box.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector2 scaled = new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y));
                return new Bounds(transform.TransformPoint(Vector2.zero), new Vector3(scaled.x, scaled.y, 0f));
            }
        }
    }

    public sealed partial class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public bool isKinematic { get; set; }

        // One physics step: gravity and velocity, nothing else.
        internal void Integrate(float dt)
        {
            if (isKinematic || !gameObject.activeInHierarchy) return;
            velocity += Physics2D.s_Gravity * dt;
            Vector3 p = transform.position;
            transform.position = new Vector3(p.x + velocity.x * dt, p.y + velocity.y * dt, p.z);
        }
    }

    public partial struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
    }

    public static partial class Physics2D
    {
        const int DefaultRaycastLayers = -5;

        internal static readonly Vector2 s_Gravity = new Vector2(0f, -9.81f);

        // Active, enabled colliders whose bounds hold the point, the nearest to the camera (lowest z) first.
        static IEnumerable<Collider2D> At(Vector2 point, int layerMask)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (GameObject go in Host.AllSceneObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.m_Components)
                {
                    Collider2D col = c as Collider2D;
                    if (col != null && col.enabled && col.OverlapPoint(point)) hits.Add(col);
                }
            }
            return hits.Select((c, i) => new { c, i }).OrderBy(x => x.c.transform.position.z).ThenByDescending(x => x.i).Select(x => x.c);
        }

        public static Collider2D OverlapPoint(Vector2 point) { return At(point, DefaultRaycastLayers).FirstOrDefault(); }

        // Only the ray's origin is tested (the code casts with a zero direction, a point query).
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            RaycastHit2D[] all = RaycastAll(origin, direction);
            return all.Length > 0 ? all[0] : new RaycastHit2D();
        }

        /// <summary>
        /// Both direction and distance are ignored here. Every collider whose bounds hold the
        /// origin is returned, ordered by z. Unity instead tests along the ray and orders hits by
        /// distance.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            return At(origin, DefaultRaycastLayers).Select(c => new RaycastHit2D { collider = c }).ToArray();
        }
    }

    public partial struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}
