using UnityEngine;

/// <summary>
/// The puzzle menu panel controls behavior of navigating to the store, and has the return home controls. 
/// </summary>
public class PuzzleMenuController : MonoBehaviour, PrideDex.LazyLayout.ILazyLayoutControllerProtocol, AdManagerListener
{
    /// <summary>
    /// The adjustment, used for staggering when time is needed to resolve correctly.
    /// </summary>
    private float lastModificationToPanelHeight = 0;

    /// <summary>
    /// The update delay, used for staggering when time is needed to resolve correctly.
    /// </summary>
    private int updateDelay;

    /// <summary>
    /// Start this instance and call this functions for any Ad updates.
    /// </summary>
    private void Start()
    {
        PrideDex.LazyLayout.LazyLayoutController.Instance.AddListener(this);

        UnitySingleton<AdManager>.Instance.AddListener(this);
        UnitySingleton<AdManager>.Instance.CheckAndShowAdBackground();

        this.adjustScreenForAd();
    }

    /// <summary>
    /// Actions for destroying this object and removing all listeners.
    /// </summary>
    private void OnDestroy()
    {
        PrideDex.LazyLayout.LazyLayoutController.Instance.RemoveListener(this);

        // The ad manager may already be destroyed at teardown, so it is checked before removing
        // the listener.
        if (null != UnitySingleton<AdManager>.Instance)
        {
            UnitySingleton<AdManager>.Instance.RemoveListener(this);
        }
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    public virtual void Update()
    {
        if (this.updateDelay > 0)
        {
            this.updateDelay--;
            if (this.updateDelay == 0)
            {
                this.adjustScreenForAd();
            }
        }
    }

    /// <summary>
    /// Ad has been loaded.
    /// </summary>
    public void AdLoaded()
    {
        // Waits one frame before resizing, so the screen size is correct first.
        this.updateDelay = 1; // need to stagger it due to screensize not being set correctly when we arrive here
    }

    /// <summary>
    /// Adjusts the screen for ad.
    /// </summary>
    private void adjustScreenForAd()
    {
        RectTransform rectTransform = this.GetComponent<RectTransform>();

        // undo previous modification
        rectTransform.sizeDelta = Vector2.zero;
        rectTransform.localPosition = rectTransform.rect.center;

        // get parent size
        Canvas parentCanvas = this.GetComponentInParent<Canvas>();
        RectTransform parentRectTransform = parentCanvas.GetComponent<RectTransform>();
        float parentHeight = parentRectTransform.sizeDelta.y; // puzzle menu is anchored 0-1 vertically

        // calculate adjustment 
        this.lastModificationToPanelHeight = UnitySingleton<AdManager>.Instance.LoadedAdHeight() * parentHeight;

        // resize puzzle menu to make more space for ad placement
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y - this.lastModificationToPanelHeight);

        // position to be above ad and in center of remaining screen
        rectTransform.localPosition = new Vector2(rectTransform.localPosition.x, rectTransform.localPosition.y + this.lastModificationToPanelHeight / 2);
    }

    /// <summary>
    /// Actions on rotate.
    /// </summary>
    public void OrientationChangedFromRotation()
    {
        this.adjustScreenForAd();
    }
}
