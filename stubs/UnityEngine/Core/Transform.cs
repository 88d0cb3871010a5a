// Stand-in of the Unity engine for headless runs: Transform and RectTransform (hierarchy; world = parent world * local TRS).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 lp;
        private Quaternion lr = Quaternion.identity;
        private Vector3 ls = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return parentT is null ? lp : parentT.TransformPoint(lp); }
            set { lp = parentT is null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentT is null ? lr : parentT.rotation * lr; }
            set { lr = parentT is null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
        public Vector3 lossyScale => parentT is null ? ls : Vector3.Scale(parentT.lossyScale, ls);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = lp + lr * Vector3.Scale(ls, position);
            return parentT is null ? p : parentT.TransformPoint(p);
        }

        /// <summary>
        /// This method is internal in this stub, though Unity's Transform.InverseTransformPoint is
        /// public.
        /// </summary>
        internal Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = parentT is null ? position : parentT.InverseTransformPoint(position);
            p = Quaternion.Inverse(lr) * (p - lp);
            return Divide(p, ls);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
            => new Vector3(b.x == 0f ? a.x : a.x / b.x, b.y == 0f ? a.y : a.y / b.y, b.z == 0f ? a.z : a.z / b.z);

        public void Rotate(Vector3 eulers) => lr = lr * Quaternion.Euler(eulers);
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        // Old API: angle in radians, around a local axis.
        public void RotateAroundLocal(Vector3 axis, float angle) => lr = lr * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis);

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        public void LookAt(Transform target) => LookAt(target.position);

        // Hierarchy
        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, not Unity's
        /// UnityException.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; !(t is null); t = t.parentT)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (!(parent is null) && parent.IsChildOf(this))
            {
                Debug.LogError("Can't set the parent of " + name + " to one of its own children.");
                return;
            }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = parent;
            if (!(parent is null))
            {
                parent.children.Add(this);
                Engine.MoveToScene(go, parent.go.sceneData);
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = parent is null ? ws : Divide(ws, parent.lossyScale);
            }
            Engine.Refresh(go);
        }

        /// <summary>
        /// A root transform always gives 0 in this stub, while Unity gives its position among the
        /// scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentT is null ? 0 : parentT.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // Root transforms are left where they are in this stub, while Unity reorders them
            // among the scene's roots.
            if (parentT is null) return;
            List<Transform> list = parentT.children;
            list.Remove(this);
            list.Insert(index < 0 ? 0 : index > list.Count ? list.Count : index, this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // foreach over the children, by index like the engine (a child moved away during the loop is skipped).
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        // AddComponent<RectTransform>: the new transform takes this one's place, values and children.
        internal Transform ReplaceWith(Transform t)
        {
            t.lp = lp; t.lr = lr; t.ls = ls;
            t.parentT = parentT;
            if (!(parentT is null)) parentT.children[parentT.children.IndexOf(this)] = t;
            foreach (Transform child in children) child.parentT = t;
            t.children.AddRange(children);
            children.Clear();
            t.go = go;
            go.components[go.components.IndexOf(this)] = t;
            go.tf = t;
            destroyed = true;
            return t;
        }

        internal void CopyLocal(Transform from)
        {
            lp = from.lp; lr = from.lr; ls = from.ls;
        }
    }

    // UI transform: plain state. Anchored position is the local position (anchors together at the parent's pivot).
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        internal void CopyRect(RectTransform from)
        {
            sizeDelta = from.sizeDelta;
            pivot = from.pivot;
        }
    }
}
