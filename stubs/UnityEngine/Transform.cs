// Stand-in for the engine (Unity): Transform — parent/children, local and world position and
// rotation (no scale math: localScale is only stored), Find/FindChild by path, GetChild, LookAt,
// direction and point conversions.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Local position, rotation and scale are stored with the parent and child links; world
    /// position and rotation are composed up the parent chain on every read and turned back into
    /// local values on every write. Scale takes no part in any of this, unlike Unity, where
    /// position, TransformPoint and InverseTransformPoint include the parents' scale.
    /// </summary>
    public class Transform : Component
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        internal void CopyPlacementFrom(Transform old)
        {
            localPos = old.localPos;
            localRot = old.localRot;
            localScl = old.localScl;
            parentTransform = old.parentTransform;
            if (parentTransform != null)
            {
                int i = parentTransform.children.IndexOf(old);
                if (i >= 0) parentTransform.children[i] = this;
            }
            children.AddRange(old.children);
            foreach (Transform c in children) c.parentTransform = this;
            old.children.Clear();
            old.parentTransform = null;
        }

        // ---------------- hierarchy ----------------
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, null) == false && p.isDestroyed) p = null;
            if (p == parentTransform) return;
            for (Transform t = p; t != null; t = t.parentTransform)
            {
                if (t == this) { Debug.LogError("Cannot make a transform a child of itself or its children"); return; }
            }
            Vector3 wp = position;
            Quaternion wr = rotation;
            SetParentInternal(p);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
            }
            EngineCore.Refresh(gameObject);
        }

        internal void SetParentInternal(Transform p)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = p;
            if (p != null) p.children.Add(this);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        /// <summary>A descendant by name or by a path of names separated by '/'; inactive ones count.</summary>
        public Transform Find(string name)
        {
            if (name == null) return null;
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { t = t.parentTransform; if (t == null) return null; continue; }
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (!c.isDestroyed && c.gameObject.name == part) { next = c; break; }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        // ---------------- placement ----------------
        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

        public Vector3 TransformPoint(Vector3 p) { return rotation * p + position; }
        public Vector3 InverseTransformPoint(Vector3 p) { return Quaternion.Inverse(rotation) * (p - position); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-10f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }
        /// <summary>Turns by Euler angles about the transform's own axes.</summary>
        public void Rotate(float x, float y, float z) { localRot = localRot * Quaternion.Euler(x, y, z); }
    }
}
