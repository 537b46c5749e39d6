/*
 * Exposes a fixed SDK build string through a read-only static property.
 */
using AudienceNetwork;
using UnityEngine;

namespace AudienceNetwork
{
    public class SdkVersion
    {
        public static string Build
        {
            get { return "4.22.0"; }
        }
    }
}
