/*
 * Part of the stand-in for the Unity engine: Transform, the position, rotation and scale of a
 * GameObject relative to its parent. World values and matrices are derived through the parent
 * chain and cached until this transform or one of its parents changes.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        Vector3 localPositionValue, localScaleValue = Vector3.one;
        Quaternion localRotationValue = Quaternion.identity;
        Transform parentValue;
        internal List<Transform> children = new List<Transform>();
        Matrix4x4 localToWorld, worldToLocal;
        bool dirty = true;
        uint inverseVersion;
        static uint versions;
        /// <summary>Changes whenever the world matrix is recomputed, so derived world data can be cached.</summary>
        internal uint version;

        internal override void CopyState() { children = new List<Transform>(); parentValue = null; dirty = true; }

        void Invalidate()
        {
            if (dirty) return;
            dirty = true;
            foreach (var child in children) child.Invalidate();
        }

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; Invalidate(); } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; Invalidate(); } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; Invalidate(); } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                if (dirty)
                {
                    var local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
                    localToWorld = parentValue == null ? local : parentValue.localToWorldMatrix * local;
                    dirty = false;
                    version = ++versions;
                }
                return localToWorld;
            }
        }
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var matrix = localToWorldMatrix;
                if (inverseVersion != version) { worldToLocal = matrix.inverse; inverseVersion = version; }
                return worldToLocal;
            }
        }

        public Vector3 position
        {
            get { return parentValue == null ? localPositionValue : parentValue.localToWorldMatrix.MultiplyPoint3x4(localPositionValue); }
            set { localPosition = parentValue == null ? value : parentValue.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }
        public Quaternion rotation
        {
            get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        /// <summary>
        /// Read-only in this stub; Unity's Transform.eulerAngles can also be set.
        /// </summary>
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
        /// <summary>
        /// Multiplies the scales of the parent chain axis by axis and ignores rotation. Unity's
        /// lossyScale also reflects rotations in the chain, so the two differ where a rotated child
        /// sits under a non-uniform scale.
        /// </summary>
        public Vector3 lossyScale { get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { rotation = r; position = p; }

        /// <summary>
        /// Read-only in this stub. In Unity, assigning parent also reparents the transform; here
        /// only SetParent does.
        /// </summary>
        public Transform parent { get { return parentValue; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentValue) return;
            Vector3 p = position, s = lossyScale;
            var r = rotation;
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            Invalidate();
            if (worldPositionStays)
            {
                rotation = r;
                position = p;
                var ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Divide(s.x, ps.x), Divide(s.y, ps.y), Divide(s.z, ps.z));
            }
            if (go != null && go.activeInHierarchy) go.WakeTree();
        }
        static float Divide(float a, float b) { return b == 0 ? a : a / b; }

        public bool IsChildOf(Transform other)
        {
            for (var t = this; t != null; t = t.parentValue) if (t == other) return true;
            return false;
        }

        /// <summary>Finds a descendant by a path of child names separated by '/'.</summary>
        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var child in current.children) if (child.name == part) { next = child; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public void LookAt(Vector3 target) { LookAt(target, Vector3.up); }
        public void LookAt(Vector3 target, Vector3 worldUp)
        {
            var direction = target - position;
            if (direction.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(direction, worldUp);
        }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
    }
}
