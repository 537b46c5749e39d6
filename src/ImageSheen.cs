/*
 * Sweeps a highlight image across a UI Image on a repeating timer. Start clips the target with a
 * Mask, adding one if none exists, and parents an instance of the "ButtonSheen" resource to it. It
 * then sizes that instance, parks it just outside the left edge, and starts a playSheenAfterDelay
 * and animateSheen coroutine pair that restart each other while LoopTime is positive. OnDestroy
 * stops the coroutines and removes the sheen and any Mask that Start added.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class ImageSheen : MonoBehaviour
{
    [Space(5)]
    [Header("Optional Parameter")]
    public Sprite SheenImage;

    private Mask mask;
    private Button button;
    private Image image;
    private Image buttonSheen;
    private RectTransform sheenRT;
    private RectTransform targetRT;

    [Header("Timing")]
    public float SheenSpeed = 1.0f;

    [Tooltip("The time after each sheen completes before it will repeat. 0 Will not repeat.")]
    public float LoopTime = 1.0f;
    /// <summary>
    /// Seconds per sweep, recomputed at each sweep: a target width of 500 at SheenSpeed 1 gives 500
    /// / 250 / 1 = 2 seconds.
    /// </summary>
    private float sheenDuration;
    private const float UNITS_PER_SECOND = 250.0f;

    /// <summary>
    /// Records that Start added the Mask, so OnDestroy removes only a Mask it created.
    /// </summary>
    private bool createdMask = false;



    void Start ()
    {
        image = GetComponent<Image>();
        if(image == null)
        {
            return;
        }

        mask = image.GetComponent<Mask>();
        if (mask == null)
        {
            createdMask = true;
            // Add a Mask so the sheen shows within the bounds of the object.
            mask = image.gameObject.AddComponent<Mask>();
        }

        buttonSheen = Instantiate(Resources.Load<Image>("ButtonSheen"));
        buttonSheen.transform.SetParent(image.transform);

        if (SheenImage != null)
        {
            buttonSheen.sprite = SheenImage;
        }
        sheenRT = buttonSheen.GetComponent<RectTransform>();
        targetRT = image.GetComponent<RectTransform>();

        resizeForTarget();
        StartCoroutine(playSheenAfterDelay());
    }

    void OnDestroy()
    {
        StopAllCoroutines();

        if (createdMask)
        {
            Destroy(mask);
        }

        Destroy(buttonSheen);
    }

    IEnumerator animateSheen()
    {
        //This wont work if the UI changes size, like the "Leaderboard" button on the Main Menu, but that's A-ok
        sheenDuration = targetRT.rect.width / UNITS_PER_SECOND / SheenSpeed;

        float elapsedDuration = 0.0f;
        float initialPosition = sheenRT.localPosition.x;
        // The travel is the sheen's width plus the target's width, so the sweep starts and ends
        // fully outside the masked area.
        float finalPosition = sheenRT.localPosition.x + sheenRT.rect.width + targetRT.rect.width;

        while (elapsedDuration < sheenDuration)
        {
            elapsedDuration += Time.deltaTime;
            // Mathf.Lerp clamps t to 1, so a last frame that overshoots sheenDuration still stops
            // exactly at finalPosition.
            this.buttonSheen.transform.localPosition = new Vector2(Mathf.Lerp(initialPosition, finalPosition, elapsedDuration / sheenDuration), sheenRT.localPosition.y);
            yield return null;
        }

        //Sheen Back Done
        resetSheenPosition();
        if (LoopTime > 0.0f)
        {
            StartCoroutine(playSheenAfterDelay());
        }
    }

    IEnumerator playSheenAfterDelay()
    {
        // The first sweep also waits LoopTime after Start.
        yield return new WaitForSeconds(LoopTime);
        StartCoroutine(animateSheen());
    }

    void resizeForTarget()
    {
        if (buttonSheen == null)
        {
            return;
        }

        float extraHeight = sheenRT.rect.height - targetRT.rect.height;
        // Worked example: a sheen of 100 × 50 over a target 40 high gives extraHeight = 10 and
        // extraWidth = 60 / 50 × 100 = 120.
        float extraWidth = (sheenRT.rect.height + extraHeight) / sheenRT.rect.height * sheenRT.rect.width;

        // The height grows by the target's full height, and the width grows by extraWidth.
        sheenRT.sizeDelta = new Vector2(sheenRT.sizeDelta.x + extraWidth, sheenRT.sizeDelta.y + targetRT.rect.height);

        resetSheenPosition();
    }

    void resetSheenPosition()
    {
        if (buttonSheen == null)
        {
            return;
        }

        // With centred pivots, this puts the sheen's right edge on the target's left edge: widths
        // of 200 and 120 give x = -160.
        sheenRT.localPosition = new Vector2(-((targetRT.rect.width + sheenRT.rect.width) / 2.0f), 0.0f);
    }
}
