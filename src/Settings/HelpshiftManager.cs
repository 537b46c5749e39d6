using System.Collections.Generic;
using Helpshift;
using UnityEngine;

/// <summary>
/// Help and support through the Helpshift SDK: the FAQ screen, with the app version sent along as
/// metadata.
/// </summary>
public class HelpshiftManager : UnitySingleton<HelpshiftManager>
{
    public void UpdateJigsawMetadata()
    {
        Dictionary<string, object> metadata = new Dictionary<string, object>();
        metadata["version"] = Application.version;
        HelpshiftSdk.UpdateMetaData(metadata);
    }

    public void ShowFaqs()
    {
        HelpshiftSdk.ShowFAQs();
    }
}
