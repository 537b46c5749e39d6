using UnityEngine;

/// <summary>
/// A menu panel pushed by MenuManager. Panels hear when the internet comes and goes while they
/// are enabled, and the back key while they are the current panel.
/// </summary>
public class PanelController : UIView
{
    protected bool isApplicationQuitting = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        NetworkManager.Instance.OnInternetConnectionEstablished += OnInternetConnectionEstablished;
        NetworkManager.Instance.OnInternetConnectionLost += OnInternetConnectionLost;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (!isApplicationQuitting)
        {
            NetworkManager.Instance.OnInternetConnectionEstablished -= OnInternetConnectionEstablished;
            NetworkManager.Instance.OnInternetConnectionLost -= OnInternetConnectionLost;
        }
    }

    void OnApplicationQuit()
    {
        isApplicationQuitting = true;
    }

    protected virtual void OnApplicationPause(bool pauseState)
    {
    }

    public virtual void OnInternetConnectionEstablished()
    {
    }

    public virtual void OnInternetConnectionLost()
    {
    }

    /// <summary>
    /// Leaves the panel for the one under it.
    /// </summary>
    public virtual void OnBackButtonPressed()
    {
        if (PopWhenBackButtonPressed)
        {
            IXTADOR.Core.MenuManager.Instance.PopPanel();
        }
    }

    protected virtual void adjustScreenForAd()
    {
    }
}
