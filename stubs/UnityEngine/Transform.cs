// Stand-in for the Unity engine (not Unity's code): Transform, with world values through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Vector3 lp = Vector3.zero;
        private Quaternion lr = Quaternion.identity;
        private Vector3 ls = Vector3.one;
        private Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return parentValue == null ? lp : parentValue.rotation * Vector3.Scale(parentValue.lossyScale, lp) + parentValue.position; }
            set
            {
                lp = parentValue == null ? value
                    : Divide(Quaternion.Inverse(parentValue.rotation) * (value - parentValue.position), parentValue.lossyScale);
            }
        }
        public Quaternion rotation
        {
            get { return parentValue == null ? lr : parentValue.rotation * lr; }
            set { lr = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        public Vector3 lossyScale { get { return parentValue == null ? ls : Vector3.Scale(parentValue.lossyScale, ls); } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

        // Setting the parent keeps the world position, rotation and scale.
        public Transform parent
        {
            get { return parentValue; }
            set
            {
                var p = value;
                if (ReferenceEquals(p, parentValue)) return;
                for (var a = p; a != null; a = a.parentValue)
                    if (ReferenceEquals(a, this)) { Debug.LogError("Cannot make a transform a child of itself."); return; }
                var wp = position; var wr = rotation; var ws = lossyScale;
                Host.ChangeActivity(gameObject, () =>
                {
                    Attach(p);
                    position = wp;
                    rotation = wr;
                    ls = p == null ? ws : Divide(ws, p.lossyScale);
                });
            }
        }
        public Transform root { get { return parentValue == null ? this : parentValue.root; } }
        /// <summary>
        /// Iterates a copy, so reparenting inside the loop is seen only by the next loop; Unity's
        /// enumerator reads the children live by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }

        // Re-links the hierarchy without any lifecycle or world-value work.
        internal void Attach(Transform p)
        {
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = p;
            if (p != null) p.children.Add(this);
        }

        private static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
    }
}
