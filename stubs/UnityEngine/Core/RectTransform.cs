// Stand-in for the Unity engine's RectTransform: the local position follows from the anchors within the
// parent's rect, the pivot and anchoredPosition; the size from the anchors and sizeDelta.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A new RectTransform here always starts with sizeDelta 100 by 100.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        internal Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        Vector2 anchoredPos;

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            anchoredPos = other.localPos;
        }

        public Vector2 anchorMin { get { return anchorMinValue; } set { anchorMinValue = value; } }
        public Vector2 anchorMax { get { return anchorMaxValue; } set { anchorMaxValue = value; } }
        public Vector2 pivot { get { return pivotValue; } set { pivotValue = value; } }
        public Vector2 sizeDelta { get { Canvas.FitRoot(this); return sizeDeltaValue; } set { sizeDeltaValue = value; } }
        public Vector2 anchoredPosition { get { return anchoredPos; } set { anchoredPos = value; } }

        Rect ParentRect()
        {
            return parentTransform is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            return new Vector2(pr.x + pr.width * (anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x),
                pr.y + pr.height * (anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y));
        }

        public override Vector3 localPosition
        {
            get
            {
                Canvas.FitRoot(this);
                Vector2 r = AnchorReference();
                return new Vector3(r.x + anchoredPos.x, r.y + anchoredPos.y, localPos.z);
            }
            set
            {
                Vector2 r = AnchorReference();
                anchoredPos = new Vector2(value.x - r.x, value.y - r.y);
                localPos.z = value.z;
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect();
                Vector2 size = sizeDelta;
                size = new Vector2(pr.width * (anchorMaxValue.x - anchorMinValue.x) + size.x, pr.height * (anchorMaxValue.y - anchorMinValue.y) + size.y);
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }
    }
}
