// Stand-in for the Unity engine's Transform: a parent/child hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only part of Unity's Transform API exists here; members such as SetSiblingIndex,
    /// DetachChildren, TransformVector and hasChanged, which Unity's Transform has, are absent.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;
        private Transform parentTransform;
        private List<Transform> children = new List<Transform>();

        internal List<Transform> Children => children;
        internal void ResetChildren() { children = new List<Transform>(); parentTransform = null; }
        internal void SetParentRaw(Transform p) { parentTransform = p; p.children.Add(this); }

        // Replaces a plain Transform by this one (a RectTransform) on the same GameObject.
        internal void TakeOver(Transform old)
        {
            localPos = old.localPos; localRot = old.localRot; localScl = old.localScl;
            parentTransform = old.parentTransform;
            children = old.children;
            foreach (Transform c in children) c.parentTransform = this;
            if (parentTransform != null)
            {
                int i = parentTransform.children.IndexOf(old);
                if (i >= 0) parentTransform.children[i] = this;
            }
            old.destroyed = true;
        }

        public Transform parent
        {
            get => parentTransform == null || parentTransform.destroyed ? null : parentTransform;
            set => SetParent(value, true);
        }

        public Transform root { get { Transform t = this; while (t.parent != null) t = t.parent; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            if (parentTransform != null) parentTransform.children.RemoveAll(x => ReferenceEquals(x, this));
            parentTransform = p;
            if (p != null)
            {
                p.children.Add(this);
                gameObject.sceneHandle = p.root.gameObject.sceneHandle;
            }
            else if (!gameObject.sceneHandle.IsScene && gameObject.sceneHandle != SceneManagement.SceneManager.DontDestroyOnLoadHandle)
            {
                gameObject.sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            }
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
        }

        private static float Div(float a, float b) => System.Math.Abs(b) < 1e-8f ? a : a / b;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value.normalized; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(localPos, localRot, localScl);
                return parent != null ? parent.localToWorldMatrix * m : m;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => parent != null ? parent.localToWorldMatrix.MultiplyPoint3x4(localPos) : localPos;
            set => localPos = parent != null ? parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value;
        }

        public Quaternion rotation
        {
            get => parent != null ? parent.rotation * localRot : localRot;
            set => localRot = (parent != null ? Quaternion.Inverse(parent.rotation) * value : value).normalized;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScl;
                for (Transform t = parent; t != null; t = t.parent) s = Vector3.Scale(s, t.localScl);
                return s;
            }
        }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(float x, float y, float z, Space space) => Rotate(new Vector3(x, y, z), space);

        public void Rotate(Vector3 euler, Space space)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (space == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in cur.children) if (!c.destroyed && c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parent) if (t == p) return true; return false; }
    }
}
