// Stand-in for Fabric Crashlytics crash reporting: custom keys are accepted, nothing is kept or reported.
namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void SetKeyValue(string key, string value)
        {
        }
    }
}
