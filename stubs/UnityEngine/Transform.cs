// Stand-in for the Unity engine's Transform and RectTransform: the hierarchy and the 2D layout
// math of UI rects (anchors, pivot, sizeDelta, scale). Rotation is kept but not applied.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition;

        /// <summary>
        /// Read-only in this stub; in Unity parent can also be set, which acts like SetParent with
        /// the world position kept.
        /// </summary>
        public Transform parent => _parent;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public virtual Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 point) => position + Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 scale = lossyScale;
            Vector3 offset = point - position;
            return new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            // Only the world position is restored in this stub; Unity with worldPositionStays also
            // adjusts the local rotation and scale so the world values stay.
            if (worldPositionStays)
                position = world;
        }

        /// <summary>
        /// Finds a child by name; a path such as "List/Radial Size" goes down one level a name.
        /// </summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string name in path.Split('/'))
                found = found?._children.FirstOrDefault(c => c.name == name);
            return found;
        }

        /// <summary>
        /// True when parent is this transform or one of its ancestors.
        /// </summary>
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t._parent)
            {
                if (t == parent)
                    return true;
            }

            return false;
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        protected internal override Component Copy()
        {
            var copy = (Transform)base.Copy();
            copy._parent = null;
            copy._children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        private float _z;

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// The pivot's place relative to the anchors' reference point.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }

        /// <summary>
        /// The rect in local space, around the pivot: sizeDelta plus the anchors' share of the
        /// parent's size.
        /// </summary>
        public Rect rect
        {
            get
            {
                Rect parentRect = ParentRect();
                float width = sizeDelta.x + (anchorMax.x - anchorMin.x) * parentRect.width;
                float height = sizeDelta.y + (anchorMax.y - anchorMin.y) * parentRect.height;
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 anchor = AnchorReference();
                return new Vector3(anchor.x + anchoredPosition.x, anchor.y + anchoredPosition.y, _z);
            }
            set
            {
                Vector2 anchor = AnchorReference();
                anchoredPosition = new Vector2(value.x - anchor.x, value.y - anchor.y);
                _z = value.z;
            }
        }

        /// <summary>
        /// Fills bottom-left, top-left, top-right, bottom-right in world space.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }

        private Rect ParentRect()
        {
            var parentRect = parent as RectTransform;
            return parentRect != null ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);
        }

        private Vector2 AnchorReference()
        {
            Rect parentRect = ParentRect();
            return new Vector2(
                parentRect.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * parentRect.width,
                parentRect.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * parentRect.height
            );
        }
    }
}
