using Helpshift;
using TMPro;
using UnityEngine;

/// <summary>
/// The unread support messages badge: hidden at 0, otherwise shows the count Helpshift reports.
/// </summary>
public class PuzzleHelpshiftNotificationCounter : MonoBehaviour
{
    public GameObject Badge;
    public TextMeshProUGUI CountText;

    public void RegisterNotificationEvent()
    {
        HelpshiftSdk.NotificationCountReceived += SetCount;
    }

    public void UnregisterNotificationEvent()
    {
        HelpshiftSdk.NotificationCountReceived -= SetCount;
    }

    public void SetInitialCount()
    {
        SetCount(0);
        HelpshiftSdk.RequestNotificationCount();
    }

    private void SetCount(int count)
    {
        Badge.SetActive(count > 0);
        CountText.text = count.ToString();
    }
}
