// Stand-in for Fabric Crashlytics crash reporting: custom keys are kept, nothing is reported.
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        /// <summary>The keys set so far (stand-in only, for tests).</summary>
        public static readonly Dictionary<string, string> StandInKeys = new Dictionary<string, string>();

        public static void SetKeyValue(string key, string value)
        {
            StandInKeys[key] = value;
        }
    }
}
