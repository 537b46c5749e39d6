/*
 * A base MonoBehaviour for screens and panels: it registers with the lazy layout controller while
 * enabled, keeps a stack of child views, and supplies default transitions that run their callbacks
 * at once and finish immediately. Subclasses override the Transition methods to animate, while the
 * ...Finsihed methods carry the end-state effects, such as hiding a backgrounded panel or
 * destroying the view's GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UIView : MonoBehaviour, PrideDex.LazyLayout.ILazyLayoutControllerProtocol
{
    /** Flag for somewhere to track when this view is ready. */
    public bool IsReady = false;

	/** Flag for somewhere to track when this view's data has been loaded. */
	public bool DataLoaded = false;
    
    public bool IsPanel;
    public string UIID;
    public bool PopWhenBackButtonPressed = true;
    /// <summary>
    /// Children are held as a stack, so the most recently pushed child is the top one, and foreach
    /// in FindChildByID and DestroyAllUIChildren walks them from top to bottom.
    /// </summary>
    public Stack<UIView> UIChildren = new Stack<UIView>();

	protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void OnEnable()
    {
        // Registration only happens if the controller already exists when this view is enabled.
        if (PrideDex.LazyLayout.LazyLayoutController.Instance != null)
        {
            PrideDex.LazyLayout.LazyLayoutController.Instance.AddListener(this);
        }
    }

    protected virtual void OnDisable()
    {
        if (PrideDex.LazyLayout.LazyLayoutController.Instance != null)
        {
            PrideDex.LazyLayout.LazyLayoutController.Instance.RemoveListener(this);
        }
    }

    public virtual void loadData()
    {
        this.DataLoaded = true;
    }

    public UIView GetTopChild()
    {
        // An empty stack gives null here, since Peek would throw.
        if(UIChildren.Count == 0)
        {
            return null;
        }

        return UIChildren.Peek();
    }

    public UIView FindChildByID(string id)
    {
        foreach(UIView child in UIChildren)
        {
            if(child != null && child.UIID == id)
            {
                return child;
            }
        }

        return null;
    }

    public void DestroyAllUIChildren()
    {
        foreach(UIView child in UIChildren)
        {
            child.TransitionDestroyFinsihed();
        }

        // Clearing comes after the loop because changing a Stack during enumeration throws.
        UIChildren.Clear();
    }

    public virtual void TransitionCreate(Action<UIView> callback)
    {
        this.TransitionCreateFinsihed();

        if(callback != null)
        {
            callback(this);
        }
    }

    public virtual void TransitionDestroy(Action<UIView> callback)
    {
        // The callback runs before the destroy step, whereas TransitionCreate finishes first and
        // then calls back.
        if(callback != null)
        {
            callback(this);    
        }
        
        this.TransitionDestroyFinsihed();
    }

	public virtual void TransitionEnterBackground(UIView otherElement, Action<UIView> callback)
	{
		if(callback != null)
        {
            callback(this);
        }

        this.TransitionEnterBackgroundFinsihed();
	}

	public virtual void TransitionEnterForeground(UIView otherElement, Action<UIView> callback)
	{
        this.TransitionEnterForegroundFinsihed();

		if(callback != null)
        {
            callback(this);
        }
	}

	public virtual void TransitionEnterBackgroundFinsihed()
	{
        // Only panels are deactivated when sent to the background; other views stay active.
        if(this.IsPanel)
        {
            gameObject.SetActive(false);
        }
	}

	public virtual void TransitionEnterForegroundFinsihed()
	{
	}

	public virtual void TransitionDestroyFinsihed()
    {
        GameObject.Destroy(this.gameObject);
        // This runs for every destroyed view, including each child in DestroyAllUIChildren.
        Resources.UnloadUnusedAssets();
    }

    public virtual void TransitionCreateFinsihed()
    {
    }

    public virtual void OrientationChangedFromRotation()
	{
	}
}
