/*
 * Frame-driven UI tweens. The base class counts time in Update and maps it linearly to a progress
 * from 0 to 1. Each subclass only turns a progress value into a position, size, scale or alpha.
 * PlayTransition starts a play, and StopTransition cancels it without calling the callback. The
 * fade classes share SetAlpha, and each override only picks what gets faded: the object's own
 * CanvasGroup, a given CanvasGroup, an Image or a TextMeshPro text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Plays a value from its start (progress 0) to its end (progress 1) over Duration seconds after
/// a delay; played backwards it runs from 1 to 0. onDone gets true when the play ends.
/// </summary>
public abstract class TransitionController : MonoBehaviour
{
    public float Duration = 0.3f;

    private bool playing = false;
    private bool forward = true;
    private float delay = 0f;
    private float elapsed = 0f;
    private Action<bool> onDone = null;

    public abstract void UpdateTransition(float progress);

    public void PlayTransition(bool playForward, float delayInSeconds = 0f, Action<bool> done = null)
    {
        playing = true;
        forward = playForward;
        delay = delayInSeconds;
        elapsed = 0f;
        onDone = done;
        // The start value is applied at once, so a delayed play holds it through the delay.
        // Calling this again while playing restarts from the start and replaces the old callback
        // without invoking it.
        UpdateTransition(forward ? 0f : 1f);
    }

    /// <summary>
    /// Stops without telling onDone; toEnd leaves the value where the play would have ended.
    /// </summary>
    public void StopTransition(bool toEnd)
    {
        playing = false;
        onDone = null;
        if (toEnd)
        {
            UpdateTransition(forward ? 1f : 0f);
        }
    }

    public bool IsPlaying()
    {
        return playing;
    }

    protected virtual void Update()
    {
        if (!playing)
        {
            return;
        }
        if (delay > 0f)
        {
            // Delay time that overshoots zero is not carried into elapsed, so the tween itself
            // starts on the frame after the delay runs out.
            delay -= Time.deltaTime;
            return;
        }

        elapsed += Time.deltaTime;
        // A zero or negative Duration finishes on the first frame. Example: with Duration 0.3,
        // after 0.15 s t is 0.5; played backwards, 0.06 s gives t 0.2 and applies progress 0.8.
        float t = Duration > 0f ? Mathf.Clamp01(elapsed / Duration) : 1f;
        UpdateTransition(forward ? t : 1f - t);
        if (t >= 1f)
        {
            playing = false;
            // The callback is cleared before it runs. That lets the callback start a new play
            // without the new callback being wiped afterwards.
            Action<bool> done = onDone;
            onDone = null;
            if (done != null)
            {
                done(true);
            }
        }
    }
}

public abstract class VectorTransitionController : TransitionController
{
    public Vector2 StartVector;
    public Vector2 EndVector;

    protected Vector2 VectorAt(float progress)
    {
        // Progress 0 gives StartVector and 1 gives EndVector. Vector2.Lerp clamps progress to that
        // range.
        return Vector2.Lerp(StartVector, EndVector, progress);
    }
}

public class UIPosTransitionController : VectorTransitionController
{
    public override void UpdateTransition(float progress)
    {
        ((RectTransform)transform).anchoredPosition = VectorAt(progress);
    }
}

public class UISizeTransitionController : VectorTransitionController
{
    public override void UpdateTransition(float progress)
    {
        ((RectTransform)transform).sizeDelta = VectorAt(progress);
    }
}

public class UIScaleTransitionController : VectorTransitionController
{
    public override void UpdateTransition(float progress)
    {
        Vector2 scale = VectorAt(progress);
        // z is always set to 1, whatever it was before.
        transform.localScale = new Vector3(scale.x, scale.y, 1f);
    }
}

/// <summary>
/// Fades from transparent (progress 0) to opaque (progress 1); by itself it fades its own
/// CanvasGroup.
/// </summary>
public class FadeTransitionController : TransitionController
{
    public override void UpdateTransition(float progress)
    {
        SetAlpha(progress);
    }

    public virtual void SetAlpha(float alpha)
    {
        // The CanvasGroup is looked up again on every call.
        GetComponent<CanvasGroup>().alpha = alpha;
    }
}

public class FadeCanvasTransitionController : FadeTransitionController
{
    public CanvasGroup CanvasGroupToFade;

    public override void SetAlpha(float alpha)
    {
        CanvasGroupToFade.alpha = alpha;
    }
}

public class FadeImageTransitionController : FadeTransitionController
{
    public Image ImageToFade;

    public override void SetAlpha(float alpha)
    {
        Color c = ImageToFade.color;
        // Only alpha changes; the colour's RGB is kept.
        ImageToFade.color = new Color(c.r, c.g, c.b, alpha);
    }
}

public class FadeTextTransitionController : FadeTransitionController
{
    public TextMeshProUGUI TextToFade;

    public override void SetAlpha(float alpha)
    {
        Color c = TextToFade.color;
        TextToFade.color = new Color(c.r, c.g, c.b, alpha);
    }
}
