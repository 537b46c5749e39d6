using UnityEngine;

/// <summary>
/// A menu panel pushed by MenuManager. Panels hear when the internet comes and goes while they
/// are enabled.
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

    protected virtual void adjustScreenForAd()
    {
    }
}
