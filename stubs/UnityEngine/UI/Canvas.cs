// Stand-in for the Unity engine's Canvas, CanvasScaler and CanvasGroup: a root canvas spans the
// screen (divided by the scaler's factor); the rest are data holders.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor
        {
            get
            {
                UI.CanvasScaler scaler = GetComponent<UI.CanvasScaler>();
                return scaler == null ? 1f : scaler.Factor();
            }
        }

        // A root canvas covers the screen: centred, scaled by the scaler's factor.
        internal static void FitRoot(RectTransform rt)
        {
            if (rt.parentTransform != null || rt.owner == null) return;
            Canvas canvas = rt.owner.GetComponent<Canvas>();
            if (canvas == null) return;
            float f = canvas.scaleFactor;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDeltaValue = new Vector2(Screen.width / f, Screen.height / f);
            rt.anchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            rt.localScale = new Vector3(f, f, f);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;

        internal float Factor()
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
            float w = (float)Math.Log(Screen.width / referenceResolution.x, 2);
            float h = (float)Math.Log(Screen.height / referenceResolution.y, 2);
            return (float)Math.Pow(2, w + (h - w) * matchWidthOrHeight);
        }
    }
}
