// Stand-in for Prime31's Etcetera Android plug-in: runtime permissions and the photo album chooser.
// A request waits like the device dialog does, until a test or the host answers it with a StandIn* call,
// which raises the event the game listens to.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        static readonly HashSet<string> granted = new HashSet<string>();
        static string[] asked;

        public static bool checkSelfPermission(string permission)
        {
            return granted.Contains(permission);
        }

        public static void requestPermissions(string[] permissions, int requestCode)
        {
            PluginStandIn.Record("EtceteraAndroid.requestPermissions " + string.Join(",", permissions));
            asked = permissions;
        }

        public static void promptForPictureFromAlbum(string title)
        {
            PluginStandIn.Record("EtceteraAndroid.promptForPictureFromAlbum " + title);
        }

        /// <summary>Stand-in only: the player answers the pending permission dialog.</summary>
        public static void StandInAnswerPermissions(bool grant)
        {
            EtceteraAndroidManager.PermissionsResult result = new EtceteraAndroidManager.PermissionsResult();
            result.permissions = asked ?? new string[0];
            result.grantResults = new bool[result.permissions.Length];
            for (int i = 0; i < result.permissions.Length; i++)
            {
                result.grantResults[i] = grant;
                if (grant) granted.Add(result.permissions[i]);
                else granted.Remove(result.permissions[i]);
            }
            asked = null;
            EtceteraAndroidManager.onRequestPermissionsResultEvent?.Invoke(result);
        }

        /// <summary>Stand-in only: the player picks the image file at path in the album chooser.</summary>
        public static void StandInPickFromAlbum(string path)
        {
            EtceteraAndroidManager.albumChooserSucceededEvent?.Invoke(path);
        }

        /// <summary>Stand-in only: the player backs out of the album chooser.</summary>
        public static void StandInCancelAlbum()
        {
            EtceteraAndroidManager.albumChooserCancelledEvent?.Invoke();
        }
    }

    public static class EtceteraAndroidManager
    {
        public static Action<string> albumChooserSucceededEvent;
        public static Action albumChooserCancelledEvent;
        public static Action<PermissionsResult> onRequestPermissionsResultEvent;

        public class PermissionsResult
        {
            public string[] permissions;
            public bool[] grantResults;
        }
    }
}
