using System.Collections;
using Pridedex.Logging;
using PrideDex.LazyLayout;
using UnityEngine;

/// <summary>
/// Resizes its RectTransform through sizeDelta to match AspectRatio, which is width over height; in
/// the percent modes it is instead a percentage of the parent.
/// </summary>
[ExecuteInEditMode]
public class AspectFitter : MonoBehaviour, ILazyLayoutControllerProtocol
{
    /// <summary>
    /// In run mode this only updates aspect ratio on start and rotation
    /// In editor this component live updates
    /// If this item is sitting in a layout group use an Aspect Ratio Fitter
    /// </summary>
    [Header("In run mode this only updates aspect ratio on start and rotation")]
    [Header("In editor this component live updates")]
    [Header("If this item is sitting in a layout group use an Aspect Ratio Fitter")]
    [Space(10)]
    public AspectFitterMode AspectMode;

    /// <summary>
    /// Will perform an additional update this many frames after Start() updates the aspect ratio.
    /// If 0 no additional update is performed
    /// </summary>
    [Tooltip("Will perform an additional update this many frames after Start() updates the aspect ratio. If 0 no additional update is performed")]
    public int QuickUpdate = 5;
    /// <summary>
    /// Zero disables every mode, which also avoids dividing by zero.
    /// </summary>
    public float AspectRatio;

    /// <summary>
    /// Will obey the requested aspect ratio or percentage but
    /// will ensure the entire element is encapsulated by the screen.
    /// </summary>
    [Tooltip("Will obey the requested aspect ratio or percentage but will ensure the entire element is encapsulated by the screen.")]
    public bool LockToScreenBounds;


    public AspectFitterUpdated AspectFitterUpdatedDelegate;

    public delegate void AspectFitterUpdated();

    public enum AspectFitterMode
    {
        None,
        WidthControlsHeight,
        HeightControlsWidth,
        FitInParent,
        PercentHeightOfParent,
        PercentWidthOfParent
    }

    /// <summary>
    /// Set when an update was requested while inactive, so OnEnable can run it later.
    /// </summary>
    private bool dirty = false;

    void Start()
    {
        if (Debug.isDebugBuild)
        {
            var trans = transform;
            var debugname = trans.name;
            trans = trans.parent;
            while (trans != null)
            {
                debugname = string.Format("{0}.{1}", trans.name, debugname);
                trans = trans.parent;
            }
            Journal.LogWarning(this, "Component still using AspectFitter: " + debugname);
        }


        updateAspectRatio();

        // schedule a hard run
        if (isActiveAndEnabled && QuickUpdate > 0)
        {
            // A coroutine cannot start on an inactive object, so the update is deferred through
            // dirty instead.
            StartCoroutine(UpdateAfterFrames(QuickUpdate));
        }
        else
        {
            dirty = true;
        }
    }

    void OnEnable()
    {
        if (dirty)
        {
            dirty = false;
            // Deferred updates always wait 5 frames, whatever delay was requested.
            StartCoroutine(UpdateAfterFrames(5));
        }
    }

    // ILazyLayoutControllerProtocol
    public void OrientationChangedFromRotation()
    {
        updateAspectRatio();
    }

    /// <summary>
    /// Externally force an update in N number of frames
    /// </summary>
    public void ForceUpdateApsectRatio()
    {
        ForceUpdateApsectRatio(1);
    }

    /// <summary>
    /// Externally force an update in N number of frames
    /// </summary>
    /// <param name="framesToDelay"></param>
    public void ForceUpdateApsectRatio(int framesToDelay)
    {
        if (isActiveAndEnabled)
        {
            StartCoroutine(UpdateAfterFrames(framesToDelay));
        }
        else
        {
            dirty = true;
        }
    }

    private IEnumerator UpdateAfterFrames(int numberOfFrames)
    {
        // For example, numberOfFrames 5 yields five frames before updating; 0 or less updates at
        // once.
        while (numberOfFrames-- > 0)
        {
            yield return null;
        }

        updateAspectRatio();
    }

    private void updateAspectRatio()
    {
        var element = GetComponent<RectTransform>();
        if (element == null)
            return;

        if (AspectRatio == 0f)
            return;

        var width = element.rect.width;
        var height = element.rect.height;

        switch (AspectMode)
        {
            case AspectFitterMode.None:
                break;
            case AspectFitterMode.HeightControlsWidth:
                {
                    // Adds the gap to sizeDelta rather than setting it, so this works under any
                    // anchors. With height 200 and ratio 0.5 the target width is 100.
                    var widthDifference = height * AspectRatio - width;
                    element.sizeDelta = new Vector2(element.sizeDelta.x + widthDifference, element.sizeDelta.y);
                    break;
                }
            case AspectFitterMode.WidthControlsHeight:
                {
                    var heightDifference = width / AspectRatio - height;
                    element.sizeDelta = new Vector2(element.sizeDelta.x, element.sizeDelta.y + heightDifference);
                    break;
                }
            case AspectFitterMode.FitInParent:
                {
                    var parent = element.parent;
                    if (parent == null)
                        return;
                    var parentElement = parent.GetComponent<RectTransform>();
                    if (parentElement == null)
                        return;

                    var parentHeight = parentElement.rect.height;
                    var parentWidth = parentElement.rect.width;

                    var widthDifference = 0f;
                    var heightDifference = 0f;

                    // the width requires more space but the height is already to the max, reset width to max and change height to match aspect ratio
                    if (parentWidth / AspectRatio > parentHeight)
                    {
                        heightDifference = parentHeight - height;
                        widthDifference = (parentHeight * AspectRatio) - width;
                    }
                    else
                        // change width/height to match aspect ratio i.e. full screen width and height will conform to device aspect
                    {
                        widthDifference = parentWidth - width;
                        heightDifference = (parentWidth / AspectRatio) - height;
                    }

                    element.sizeDelta = new Vector2(element.sizeDelta.x + widthDifference, element.sizeDelta.y + heightDifference);
                    break;
                }

            case AspectFitterMode.PercentHeightOfParent:
                {
                    var parent = element.parent;
                    if (parent == null)
                        return;
                    var parentElement = parent.GetComponent<RectTransform>();
                    if (parentElement == null)
                        return;

                    var parentHeight = parentElement.rect.height;
                    // For example, a parent 800 high with AspectRatio 25 gives 200.
                    var desiredHeight = parentHeight * AspectRatio / 100.0f;
                    var heightDifference = desiredHeight - height;
                    element.sizeDelta = new Vector2(element.sizeDelta.x, element.sizeDelta.y + heightDifference);
                    break;
                }

            case AspectFitterMode.PercentWidthOfParent:
                {
                    var parent = element.parent;
                    if (parent == null)
                        return;
                    var parentElement = parent.GetComponent<RectTransform>();
                    if (parentElement == null)
                        return;

                    var parentWidth = parentElement.rect.width;
                    var desiredWidth = parentWidth * AspectRatio / 100.0f;
                    var widthDifference = desiredWidth - width;
                    element.sizeDelta = new Vector2(element.sizeDelta.x + widthDifference, element.sizeDelta.y);
                    break;
                }
        }

        if (LockToScreenBounds)
        {
            fitToScreen(element);
        }

        if (AspectFitterUpdatedDelegate != null)
        {
            AspectFitterUpdatedDelegate();
        }
    }

    void fitToScreen(Transform element)
    {
        var rectElement = GetComponent<RectTransform>();
        if (rectElement == null)
            return;

        var width = rectElement.rect.width;
        var height = rectElement.rect.height;

        var widthDifference = 0f;
        var heightDifference = 0f;

        // Scales down uniformly to the screen width, else to the screen height; only one axis is
        // checked per call. Screen size is in pixels, not canvas units.
        if (width > Screen.width)
        {
            // we are too wide
            widthDifference = Screen.width - width;
            heightDifference = (height * (Screen.width / width)) - height;
        }
        else if (height > Screen.height)
        {
            // we are too tall
            widthDifference = (width * (Screen.height / height)) - width;
            heightDifference = Screen.height - height;
        }

        rectElement.sizeDelta = new Vector2(rectElement.sizeDelta.x + widthDifference, rectElement.sizeDelta.y + heightDifference);
    }
}
