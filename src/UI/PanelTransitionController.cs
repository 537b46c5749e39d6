using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Fades a panel's CanvasGroup in or out; a hidden panel ends inactive. onDone runs at the end.
/// </summary>
public class PanelTransitionController : MonoBehaviour
{
    public float transitionTimeInSeconds = 0.25f;

    protected virtual float TransitionTime(bool show)
    {
        return transitionTimeInSeconds;
    }

    public void BeginTransition(bool show, Action onDone = null)
    {
        // An inactive panel runs no coroutine, so it ends at once.
        if (!gameObject.activeInHierarchy)
        {
            if (onDone != null)
            {
                onDone();
            }
            return;
        }
        StartCoroutine(Fade(show, onDone));
    }

    private IEnumerator Fade(bool show, Action onDone)
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        float duration = TransitionTime(show);
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            if (group != null)
            {
                group.alpha = show ? t / duration : 1f - t / duration;
            }
            yield return null;
        }

        if (group != null)
        {
            group.alpha = show ? 1f : 0f;
        }
        if (!show)
        {
            gameObject.SetActive(false);
        }
        if (onDone != null)
        {
            onDone();
        }
    }
}
