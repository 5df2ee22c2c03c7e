// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform. Written from the callers in src/:
// the hierarchy, paths in Find, local and world position/rotation/scale and the point/direction transforms.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPositionValue = Vector3.zero;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        internal void ResetHierarchy(Transform newParent)
        {
            children = new List<Transform>();
            parentValue = newParent;
            if (newParent != null) newParent.children.Add(this);
        }
        internal void TakeOver(Transform old)
        {
            parentValue = old.parentValue;
            children = old.children;
            foreach (Transform c in children) c.parentValue = this;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(old)] = this;
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
        }

        public Transform parent { get { return parentValue; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentValue) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = p;
            if (p != null) p.children.Add(this);
            gameObject.SetRoot(p == null);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScaleValue = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            gameObject.RefreshActive();
        }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Transform root { get { Transform t = this; while (t.parentValue != null) t = t.parentValue; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public int GetSiblingIndex() { return parentValue != null ? parentValue.children.IndexOf(this) : GameObject.Roots.IndexOf(gameObject); }
        public void SetSiblingIndex(int index)
        {
            // Unity also reorders a root object among its scene's root objects. This stub returns
            // at once for an object with no parent, so a root keeps its place.
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Mathf.Clamp(index, 0, parentValue.children.Count), this);
        }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        // Find: a child by name, or a path of names separated by '/', inactive children included.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                foreach (Transform c in t.children) if (c.gameObject.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }
        public Vector3 localEulerAngles { get { return localRotationValue.eulerAngles; } set { localRotationValue = Quaternion.Euler(value); } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
                return parentValue != null ? parentValue.localToWorldMatrix * local : local;
            }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return parentValue != null ? parentValue.TransformPoint(localPositionValue) : localPositionValue; }
            set { localPositionValue = parentValue != null ? parentValue.InverseTransformPoint(value) : value; }
        }
        public Quaternion rotation
        {
            get { return parentValue != null ? parentValue.rotation * localRotationValue : localRotationValue; }
            set { localRotationValue = parentValue != null ? Quaternion.Inverse(parentValue.rotation) * value : value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale
        {
            get { return parentValue != null ? Vector3.Scale(parentValue.lossyScale, localScaleValue) : localScaleValue; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public void Translate(Vector3 t) { Translate(t, Space.Self); }
        public void Translate(Vector3 t, Space relativeTo) { position += relativeTo == Space.World ? t : TransformDirection(t); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
        public void Translate(Vector3 t, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(t) : t; }
        public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
        public void Rotate(Vector3 euler, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
        public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }

    // RectTransform: a Transform with a rectangle laid out against its parent's rectangle by anchors and pivot.
    public class RectTransform : Transform
    {

        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        public Vector2 anchorMin { get { return anchorMinValue; } set { Vector2 a = anchoredPosition; anchorMinValue = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get { return anchorMaxValue; } set { Vector2 a = anchoredPosition; anchorMaxValue = value; anchoredPosition = a; } }
        public Vector2 pivot { get { return pivotValue; } set { Vector2 a = anchoredPosition; pivotValue = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get { return sizeDeltaValue; } set { Vector2 a = anchoredPosition; sizeDeltaValue = value; anchoredPosition = a; } }

        Rect ParentRect { get { return parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 aMin = new Vector2(pr.x + pr.width * anchorMinValue.x, pr.y + pr.height * anchorMinValue.y);
                Vector2 aMax = new Vector2(pr.x + pr.width * anchorMaxValue.x, pr.y + pr.height * anchorMaxValue.y);
                return new Vector2(Mathf.Lerp(aMin.x, aMax.x, pivotValue.x), Mathf.Lerp(aMin.y, aMax.y, pivotValue.y));
            }
        }
        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; Vector2 r = AnchorReference; return new Vector2(lp.x - r.x, lp.y - r.y); }
            set { Vector2 r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = sizeDeltaValue.x + pr.width * (anchorMaxValue.x - anchorMinValue.x);
                float h = sizeDeltaValue.y + pr.height * (anchorMaxValue.y - anchorMinValue.y);
                return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
            }
        }
        /// <summary>
        /// Unity first checks the array. If it is null or has fewer than four elements, Unity logs
        /// an error and returns. This stub writes straight into it, so a null array throws
        /// NullReferenceException and a shorter one throws IndexOutOfRangeException, here and in
        /// GetWorldCorners.
        /// </summary>
        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
