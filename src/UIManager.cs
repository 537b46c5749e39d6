/*
 * Singleton that keeps a stack of panel UIViews, where each panel keeps its own stack of overlays
 * in UIChildren. PushUI loads a prefab, names it after its path, and pushes it onto the panel
 * stack or the top panel's overlays according to IsPanel. PopPanel and PopOverlay reverse this,
 * and Escape pops the top overlay, or the top panel when there is no overlay. Animated pushes and
 * pops switch off the parent CanvasGroup's interaction until OnTransitionDone runs. After every
 * push or pop, UpdateMask puts OverlayMask just below the top overlay, or hides it when there is
 * none.
 */
using Pridedex.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    //____________________________________________________________
    // inspector

    // Made here: the inspector cannot serialize a Stack, so nothing else fills it.
    public Stack<UIView> Panels = new Stack<UIView>();
    /// <summary>
    /// PopPanel will not pop below this count. With 1, the bottom panel always stays.
    /// </summary>
    public int PanelCountToKeep = 1;
    public Image OverlayMask;
    public string StartPanelName;

    //____________________________________________________________
    public static UIManager Instance = null;
    /// <summary>
    /// Set on an animated pop, and on an animated push only when something lies beneath. Cleared by
    /// OnTransitionDone.
    /// </summary>
    public bool InTransition = false;

    //____________________________________________________________
    // private
    private CanvasGroup canvasGroup;
    private int startPanelDelay = 2;

    //____________________________________________________________
    protected void Awake()
    {
        // The first instance wins, and later ones destroy their whole GameObject.
        // GetComponentInParent also checks this object itself.
        if (Instance == null)
        {
            Instance = this;
            this.canvasGroup = GetComponentInParent<CanvasGroup>();
        }
        else
        {
            GameObject.Destroy(gameObject);
        }
    }

    //____________________________________________________________
    protected void Start()
    {
    }

    //____________________________________________________________
    protected void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The top overlay takes priority over its panel. GetTopPanel logs a warning when there
            // are no panels.
            UIView currentEle = GetTopOverlay();
            if (currentEle == null)
            {
                currentEle = GetTopPanel();
            }
            // If the top element ignores Escape, nothing is popped, even if the element beneath
            // would allow it.
            if (currentEle != null && currentEle.PopWhenBackButtonPressed)
            {
                if (currentEle.IsPanel)
                {
                    // PopPanel still refuses at PanelCountToKeep.
                    PopPanel(true);
                }
                else
                {
                    PopOverlay(true);
                }
            }
        }
    }

    //____________________________________________________________
    public void OnDimmerClicked()
    {
        PopOverlay(true);
    }

    //____________________________________________________________
    public void GoToPanel(string name, bool bShowWithTransition = true)
    {
        // With PanelCountToKeep 1 and panels [A, B, C], this pops C and B, then pushes the named
        // prefab over A.
        this.HideAllPanels();
        PushUI(name, true, bShowWithTransition);
    }

    //____________________________________________________________
    public UIView GetPanelInHistory(string pname)
    {
        // Stack enumeration runs from top to bottom, so the newest panel with that prefab path is
        // returned.
        foreach (UIView ele in this.Panels)
        {
            if (ele.name == pname)
            {
                return ele;
            }
        }

        return null;
    }

    //____________________________________________________________
    public void HideAllPanels()
    {
        while (this.Panels.Count > PanelCountToKeep)
        {
            PopPanel(true);
        }
    }

    //____________________________________________________________
    public bool PushUI(string prefabPath, bool bShow = true, bool bShowWithTransition = true, bool useLazyLayout = true)
    {
        if (String.IsNullOrEmpty(prefabPath))
        {
            return false;
        }

        GameObject go;
        if (useLazyLayout)
        {
            // bShow is passed through, so the object may be created inactive.
            go = PrideDex.LazyLayout.LazyLayoutController.Instance.LoadPrefab(prefabPath, transform, bShow);
        }
        else
        {
            // load from resources
            go = Instantiate(Resources.Load<PanelController>(prefabPath).gameObject, transform);
            // Needs a PanelController on the prefab's root object.
            go.gameObject.SetActive(bShow);
        }

        // createName name so I can find it later
        go.name = prefabPath;

        UIView newEle = go.GetComponent<UIView>();
        if (newEle.IsPanel)
        {
            // Transitions play only when the element is shown and a transition was requested.
            return PushElementOver(this.Panels, newEle, bShow && bShowWithTransition);
        }
        else
        {
            UIView currentPanel = GetTopPanel();
            if (currentPanel == null)
            {
                // no Panels, cannot push an overlay
                Journal.LogError(this, "Pushing overlay without panel");
                return false;
            }

            return PushElementOver(currentPanel.UIChildren, newEle, bShow && bShowWithTransition);
        }
    }

    //____________________________________________________________
    private bool PushElementOver(Stack<UIView> stack, UIView newElement, bool playTransition)
    {
        UIView prevEle = null;
        if (stack.Count > 0)
        {
            prevEle = stack.Peek();
        }

        // The element is pushed before any transition starts, so GetTopOverlay and UpdateMask
        // already see it.
        stack.Push(newElement);

        if (playTransition)
        {
            // Interaction returns only when the new element's TransitionCreate calls
            // OnTransitionDone.
            this.canvasGroup.interactable = false;

            if (prevEle != null)
            {
                this.InTransition = true;
                prevEle.TransitionEnterBackground(newElement, null);
            }

            newElement.TransitionCreate(OnTransitionDone);
        }
        else if (prevEle != null)
        {
            // Without animation, the previous element goes straight to its finished background
            // state.
            prevEle.TransitionEnterBackgroundFinsihed();
        }

        UpdateMask();
        return true;
    }

    //____________________________________________________________
    public bool PopPanel(bool playTransition = true)
    {
        if (this.Panels.Count <= PanelCountToKeep)
        {
            return false;
        }
        return PopElement(this.Panels, playTransition);
    }

    //____________________________________________________________
    public bool PopOverlay(bool playTransition = true)
    {
        UIView currentEle = GetTopPanel();
        if (currentEle == null)
        {
            // not in a panel, so no overlays possible
            Journal.LogError(this, "Poping overlay without panel");
            return false;

        }
        return PopElement(currentEle.UIChildren, playTransition);
    }

    //____________________________________________________________
    private bool PopElement(Stack<UIView> stack, bool playTransition)
    {
        // Returns false on an empty stack.
        if (stack.Count > 0)
        {
            UIView removedEle = stack.Pop();
            UIView newTopElem = null;
            if (stack.Count > 0)
            {
                newTopElem = stack.Peek();
                // Only a panel beneath is reactivated; an overlay beneath is left as it is.
                if (newTopElem != null && newTopElem.IsPanel)
                {
                    newTopElem.gameObject.SetActive(true);
                }
            }

            // don't remove children until the safty of the parent, is verified
            if (removedEle != null)
            {
                // The removed element's own overlays are destroyed before its transition starts.
                removedEle.DestroyAllUIChildren();
            }

            if (playTransition)
            {
                this.canvasGroup.interactable = false;

                this.InTransition = true;

                // Only the removed element's destroy transition receives OnTransitionDone, so
                // interaction returns when that transition ends.
                removedEle.TransitionDestroy(OnTransitionDone);

                if (newTopElem != null)
                {
                    newTopElem.TransitionEnterForeground(removedEle, null);
                }
            }
            else if (removedEle != null)
            {
                // With no animation, the removed element is destroyed at once.
                removedEle.TransitionDestroyFinsihed();
            }

            UpdateMask();
            return true;
        }

        return false;
    }

    //____________________________________________________________
    public UIView GetTopPanelByID(string id)
    {
        // Searches from top to bottom by UIID, skipping null entries.
        foreach (UIView panel in this.Panels)
        {
            if (panel != null && panel.UIID == id)
            {
                return panel;
            }
        }
        return null;
    }
    //____________________________________________________________
    public UIView GetTopPanel()
    {
        if (this.Panels.Count == 0)
        {
            // no Panels
            Journal.LogWarning(this, "No panels");
            return null;
        }

        return this.Panels.Peek();
    }

    //____________________________________________________________
    public UIView GetTopOverlay()
    {
        UIView currentPanel = GetTopPanel();
        if (currentPanel == null)
        {
            return null;
        }

        return currentPanel.GetTopChild();
    }

    /////////////////////////////////////////////////////////////
    // Events

    //____________________________________________________________
    protected void OnTransitionDone(UIView uiElement)
    {
        this.InTransition = false;
        this.canvasGroup.interactable = true;
    }

    //____________________________________________________________
    private void UpdateMask()
    {
        UIView currentOverlay = GetTopOverlay();
        if (currentOverlay == null)
        {
            OverlayMask.gameObject.SetActive(false);
        }
        else
        {
            this.OverlayMask.gameObject.SetActive(true);

            // Subtracting one when the overlay is above the mask allows for the shift caused by
            // taking the mask out. With the mask at 2 and the overlay at 5, the mask moves to 4
            // and the overlay ends at 5, directly above it. With the overlay at 1 and the mask at
            // 3, the mask goes to 1 and the overlay moves to 2.
            int overlayIndex = currentOverlay.transform.GetSiblingIndex();
            int maskIndex = this.OverlayMask.transform.GetSiblingIndex();
            if (overlayIndex > maskIndex)
            {
                maskIndex = overlayIndex - 1;
            }
            else
            {
                maskIndex = overlayIndex;
            }
            this.OverlayMask.transform.SetSiblingIndex(maskIndex);
        }
    }
}
