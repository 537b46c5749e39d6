/*
 * Implements IAnalyticsProvider on top of Leanplum's Android Java class. Events are unpacked with
 * AccessData and tracked with their parameters as one JSON string. User attributes are assembled
 * from game globals and PlayerPrefs and sent the same way. An in-app message payload is handed to
 * the message overlay.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Pridedex.Logging;
using IXTADOR.Core.Data;

/// <summary>
/// Sends the game's events and the player's attributes to Leanplum through its Android library.
/// </summary>
public class LeanplumAnalyticsProvider : MonoBehaviour, IAnalyticsProvider
{
    private AndroidJavaClass leanplum;

    /// <summary>
    /// The Java class is created on first use and cached in the field. It exists only where Android
    /// Java classes can be reached.
    /// </summary>
    private AndroidJavaClass Leanplum()
    {
        if (leanplum == null)
        {
            leanplum = new AndroidJavaClass("com.leanplum.Leanplum");
        }
        return leanplum;
    }

    public void SendEvent(AnalyticsEvent e)
    {
        string name;
        Dictionary<string, object> parameters;
        double value;
        string info;
        e.AccessData(out name, out parameters, out value, out info);

        Journal.LogInfo(this, "Event " + name);
        // The parameters cross to Java as a single JSON string; a null dictionary serializes as
        // "null".
        Leanplum().CallStatic("track", name, value, info, JsonConvert.SerializeObject(parameters));
    }

    /// <summary>
    /// Leanplum's in-app message: the message overlay shows the payload.
    /// </summary>
    public void OpenPromoModuleGeneric(string payload)
    {
        Jigsaw.UI.JigsawMenuManager.Instance.PushOverlay("Overlay_IN_APP_MESSAGE").GetComponent<InAppMessageController>().SetPayload(payload);
    }

    public void UpdateUserAttributes()
    {
        Dictionary<string, object> attributes = new Dictionary<string, object>();
        // Passing true creates PREMIUM_USER if it is missing, so on a first run the default value
        // is sent.
        attributes.Add("premium", DataManager.Instance.gameGlobals.GetBool(GameGlobalsBools.PREMIUM_USER, true).Value);
        // Sends 0 when the key has never been stored.
        attributes.Add("launches", PlayerPrefs.GetInt("LAUNCH_COUNT", 0));
        Leanplum().CallStatic("setUserAttributes", JsonConvert.SerializeObject(attributes));
    }
}
