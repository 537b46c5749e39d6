// Stand-in for the Unity engine's Android bridge and Handheld: no Java runs. A call answers with a new
// bridge object, a default value, or for the few device facts the game reads (files folder, version code,
// android_id, the old app's preferences) a plain value of this machine.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args) { }

        public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName); }

        public void CallStatic(string methodName, params object[] args) { }

        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(methodName); }

        public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName); }

        public void Dispose() { }

        static T Answer<T>(string member)
        {
            object answer = null;
            if (typeof(T) == typeof(AndroidJavaObject)) answer = new AndroidJavaObject(member);
            else if (member == "getAbsolutePath") answer = Application.persistentDataPath;
            else if (member == "getVersionCode") answer = 1036000;
            else if (member == "getString") answer = SystemInfo.deviceUniqueIdentifier.Substring(0, 16);
            else if (member == "GetUserPrefsAsJSONString") answer = "{}";
            return answer is T t ? t : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

    public static class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
    }
}
