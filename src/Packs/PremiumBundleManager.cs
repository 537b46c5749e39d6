/*
 * Keeps the premium bundles keyed by bundle ID and fills them from one of two sources. From a
 * parsed PlistData it takes the whole dictionary and replaces the old one. From legacy plist XML
 * it reads the bundles node by node and adds or overwrites entries in the existing dictionary.
 * BundleForId is the read path: it returns null for an unknown id instead of throwing.
 */
using System.Collections.Generic;
using System.Xml;

public class PremiumBundleManager : UnitySingleton<PremiumBundleManager>
{
    public SerializableDictionary<int, PremiumBundle> allPremiumBundles = new SerializableDictionary<int, PremiumBundle>();

    public void ParsePremiumBundles(PlistData pd)
    {
        // A missing dictionary becomes an empty one, so BundleForId does not meet null after this
        // call.
        allPremiumBundles = pd.allPremiumBundles ?? new SerializableDictionary<int, PremiumBundle>();
    }

    /// <summary>
    /// Legacy plist: each bundle is a dict of key/value nodes (ID, GroupId, Name, Description, PackIDs).
    /// </summary>
    public void ParsePremiumBundles(XmlNode bundlesKey, XmlNode bundlesArray)
    {
        foreach (XmlNode dict in bundlesArray.ChildNodes)
        {
            PremiumBundle bundle = new PremiumBundle();
            bundle.PackIDs = new List<int>();
            // A dict's children alternate key node and value node, and stepping by two pairs them.
            // The i + 1 bound skips a trailing key that has no value node. Keys not matched below
            // are ignored.
            for (int i = 0; i + 1 < dict.ChildNodes.Count; i += 2)
            {
                XmlNode value = dict.ChildNodes[i + 1];
                switch (dict.ChildNodes[i].InnerText)
                {
                    // int.Parse throws on a non-numeric value. That stops the whole parse, and the
                    // bundles stored before it stay in the dictionary.
                    case "ID": bundle.ID = int.Parse(value.InnerText); break;
                    case "GroupId": bundle.GroupId = int.Parse(value.InnerText); break;
                    case "Name": bundle.Name = value.InnerText; break;
                    case "Description": bundle.Desc = value.InnerText; break;
                    case "PackIDs":
                        foreach (XmlNode id in value.ChildNodes)
                        {
                            bundle.PackIDs.Add(int.Parse(id.InnerText));
                        }
                        break;
                }
            }
            // A bundle with no ID key is stored under 0. A repeated ID replaces the bundle stored
            // earlier.
            allPremiumBundles[bundle.ID] = bundle;
        }
    }

    public PremiumBundle BundleForId(int id)
    {
        PremiumBundle bundle;
        allPremiumBundles.TryGetValue(id, out bundle);
        return bundle;
    }
}
