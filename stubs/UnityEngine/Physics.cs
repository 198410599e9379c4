// Stand-in for the engine (Unity): Physics raycasts against sphere colliders on active objects, by
// layer mask; Collider types, RaycastHit and LayerMask with fixed layer numbers for the project's
// named layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] layerNames = BuildNames();
        private int mask;

        private static string[] BuildNames()
        {
            string[] n = new string[32];
            // Layer names are a fixed table in this stub, where Unity reads them from the
            // project's tag and layer settings.
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            n[8] = "Tiles"; n[9] = "Ramps"; n[10] = "Props"; n[11] = "Units";
            return n;
        }

        public int value { get { return mask; } set { mask = value; } }

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.mask = intVal; return m; }

        /// <summary>The layer number of a named layer, or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < layerNames.Length; i++)
            {
                if (layerNames[i] != null && layerNames[i] == layerName) return i;
            }
            return -1;
        }

        public override string ToString() { return mask.ToString(); }
    }

    public struct RaycastHit
    {
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Transform transform { get { return m_Collider == null ? null : m_Collider.transform; } }
    }

    public class Collider : Component
    {
        private bool colliderEnabled = true;
        public bool enabled { get { return colliderEnabled; } set { colliderEnabled = value; } }

        /// <summary>The distance along the (normalised) ray to the first entry into the shape, or false.</summary>
        internal virtual bool Intersect(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }
    }

    public class SphereCollider : Collider
    {
        private Vector3 m_Center = Vector3.zero;
        private float m_Radius = 0.5f;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override bool Intersect(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 c = transform.TransformPoint(m_Center);
            Vector3 oc = origin - c;
            float b = Vector3.Dot(oc, dir);
            // The radius is not scaled by the transform here, while Unity scales a sphere
            // collider's radius by the largest absolute axis of its lossy scale.
            float cc = Vector3.Dot(oc, oc) - m_Radius * m_Radius;
            if (cc <= 0f) return false;                 // starts inside: no hit, as the engine does
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            distance = t;
            normal = (origin + dir * t - c).normalized;
            return true;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit h in Cast(origin, direction, maxDistance, layerMask))
            {
                if (!found || h.m_Distance < hitInfo.m_Distance)
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>Every hit along the ray, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask);
            // Sorting nearest first is this stub's own order; Unity does not guarantee any order
            // for RaycastAll results.
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits.ToArray();
        }

        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            Vector3 dir = direction.normalized;
            foreach (Object o in EngineCore.FindLive(typeof(Collider)))
            {
                Collider c = (Collider)o;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float d;
                Vector3 n;
                if (!c.Intersect(origin, dir, out d, out n) || d > maxDistance) continue;
                RaycastHit h = new RaycastHit();
                h.m_Distance = d;
                h.m_Normal = n;
                h.m_Collider = c;
                hits.Add(h);
            }
            return hits;
        }
    }
}
