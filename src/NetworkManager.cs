/*
 * Polls reachability every frame in Update and compares it with the cached flag. On a change it
 * stores the new state, logs it and raises exactly one of the two events. Initialize seeds the
 * flag from the current state.
 */
using System;
using Pridedex.Logging;

/// <summary>
/// Watches the device's reachability and tells when the internet comes back or goes away.
/// </summary>
public class NetworkManager : UnitySingleton<NetworkManager>
{
    /// <summary>
    /// Stays false until Initialize runs, so an offline start without Initialize raises the lost
    /// event on the first Update.
    /// </summary>
    public bool internetNotAvailable = false;

    public event Action OnInternetConnectionEstablished;
    public event Action OnInternetConnectionLost;

    public void Initialize()
    {
        internetNotAvailable = !IsInternetAvailable();
        Journal.LogInfo(this, "Internet available = " + !internetNotAvailable);
    }

    public bool IsInternetAvailable()
    {
        return Pridedex.DeviceManager.DeviceManager.HasInternetConnection;
    }

    void Update()
    {
        bool available = IsInternetAvailable();
        // The flag is stored inverted, so equality here means nothing has changed.
        if (available == !internetNotAvailable)
        {
            return;
        }

        internetNotAvailable = !available;
        Journal.LogInfo(this, "Internet available = " + available);
        // Copying the chosen event to a local keeps the null check and the call on the same
        // delegate.
        Action handler = available ? OnInternetConnectionEstablished : OnInternetConnectionLost;
        if (handler != null)
        {
            handler();
        }
    }
}
