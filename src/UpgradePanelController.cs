using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Jigsaw.UI;

/// <summary>
/// Sends upgrade view, cancel and click events, always with entry point Icon and the default
/// product fields, because nothing here sets the product fields. The back key on the upgrade
/// overlay cancels and closes it.
/// </summary>
public class UpgradePanelController : MonoBehaviour, IBackButtonHandler
{
    private decimal currentProductPrice;

    private string currentProductName = "default product name";
    private string currentProductStoreID = "default product store ID";

    private JigsawAnalytics.StoreEntryPoint lastEntryPoint = JigsawAnalytics.StoreEntryPoint.Icon;

    // Use this for initialization
    void Start ()
    {
        
    }
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    void OnEnable()
    {
        // Resets the entry point to Icon before each event so the store attributes it to the icon.
        StoreManager.Instance.StoreEntryPoint = JigsawAnalytics.StoreEntryPoint.Icon;

        AnalyticsManager.SendEvent(new PurchaseUpgradeViewEvent(currentProductName, currentProductStoreID, currentProductPrice));
    }

    public void UpgradeCancel()
    {
        StoreManager.Instance.StoreEntryPoint = JigsawAnalytics.StoreEntryPoint.Icon;
        
        AnalyticsManager.SendEvent(new PurchaseUpgradeCancelEvent(currentProductName, currentProductStoreID, currentProductPrice, string.Empty));
    }

    public void OnBackButtonPressed()
    {
        UpgradeCancel();
        JigsawMenuManager.Instance.PopOverlay();
    }

    public void PurchaseUpgrade()
    {
        StoreManager.Instance.StoreEntryPoint = JigsawAnalytics.StoreEntryPoint.Icon;
        
        AnalyticsManager.SendEvent(new PurchaseUpgradeClickEvent(currentProductName, currentProductStoreID, currentProductPrice));
    }
}
