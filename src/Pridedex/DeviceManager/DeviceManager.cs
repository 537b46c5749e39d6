/*
 * Exposes device, OS, bundle, network, audio and store information through static members that
 * share one lazily created platform instance. The Instance getter creates a persistent game object
 * carrying DeviceManagerObject. It then picks the editor base class or the Android or iOS subclass
 * and runs Initialize, which fills the cached OS and bundle fields. Static properties forward to
 * protected virtual underscore methods that a subclass can override; the base versions return
 * fixed values. DeviceManagerObject writes orientation and screen-size changes back into the
 * static fields, relays focus, headphone and rotation messages to the events, and runs the
 * editor's timed test notifications.
 */
using UnityEngine;
using System;
using Pridedex.HUDManager;

namespace Pridedex.DeviceManager
{
    public class DeviceManager
    {
        /// <summary>
        /// Name given to the created manager game object, so it can be located by name in the
        /// scene.
        /// </summary>
        public const string DeviceManagerName = "MWDeviceManager";

        /// <summary>
        /// Copied into the static IsPhone by Initialize; since Initialize runs right after
        /// construction, IsPhone gets whatever this field holds at that moment.
        /// </summary>
        public bool EditorTestIsPhone = false;

        /// <summary>
        /// Assigned only by the Instance getter; static members that read it directly see null
        /// until Instance has been accessed once.
        /// </summary>
        protected static DeviceManager mInstance = null;
        /// <summary>
        /// DeviceManagerObject.Update clears this every frame and sets it true only in a frame
        /// where the screen width or height differs from the previous frame.
        /// </summary>
        public static bool IsScreenSizeChanged = false;
     
        //Orientation related
        public static bool mIsPortrait = false;
        
        //Device related
        private string[] operatingSystemTypes = { "iPhone OS", "Android OS", "Mac OS X" };
        /// <summary>
        /// Holds the matching prefix from operatingSystemTypes, or "Unknown", once
        /// _PopulateOperatingSystemInfo has run; it is null before that.
        /// </summary>
        protected static string mOperatingSystemType = null;
        protected static Version mOperatingSystemVersion = null;
        
        //Bundle related
        protected static string mBundleIdentifier = null;
        /// <summary>
        /// Both hold an empty Version, printed as "0.0", until Initialize replaces them with values
        /// parsed from the same Application.version string.
        /// </summary>
        protected static Version mBundleVersion = new Version();
		protected static Version mBundleVersionLong = new Version();

        //Alert
        public static event Action<bool> FocusChangedEvent;
        public static event Action<bool> HeadphonesConnectedEvent;
		
		/// <summary>
		/// Raised by OnWillRotate and OnEndRotate with the incoming message passed on unchanged.
		/// </summary>
		public static event Action<string> WillRotate;
		public static event Action<string> EndRotate;

        /// <summary>
        /// Records the last state passed to ShowBusyIndicator, so that a repeated call with the
        /// same value does nothing.
        /// </summary>
        public static bool IsBusyIndicatorOn = false;
        /// <summary>
        /// Set by DeviceManagerObject.OnReceivedMemoryWarning; nothing in this class clears it.
        /// </summary>
        public static bool MemoryWarningReceived = false;

		public static bool IsPhone = false;

        public static DeviceManager Instance
        {
            get
            {
                // The manager is built only on first access and cached afterwards, so Initialize
                // runs once per run of the app.
                if ( mInstance == null )
                {
                    //Create game object first so that its Awake runs
                    GameObject deviceManager = new GameObject();
                    deviceManager.name = DeviceManagerName;
                    UnityEngine.Object.DontDestroyOnLoad(deviceManager);
                    deviceManager.AddComponent<DeviceManagerObject>();

                    // The editor check comes first, so running in the editor uses the base class
                    // even when the build target is Android or iOS.
                    if ( Application.isEditor ) {
                        mInstance = new DeviceManager();
                    }
                    else if ( Application.platform == RuntimePlatform.Android )
                    {
                        mInstance = new DeviceManagerAndroid();
                    }
                    else if ( Application.platform == RuntimePlatform.IPhonePlayer )
                    {
                        mInstance = new DeviceManagerIOS();
                    }

                    Debug.Log( "Devicemanager type is = " + mInstance.GetType().ToString() );
                    // Until this runs, the OS fields are null and the bundle versions are empty.
                    mInstance.Initialize();
                }
                return mInstance;
            }
        }

        public void StartSystem()
        {
            Debug.Log( "DeviceManager Started!!" );
        }

        protected virtual void Initialize()
        {
            Debug.Log( "Initializing DeviceManager" );
            // The OS type and version are read first, from SystemInfo.operatingSystem.
            this._PopulateOperatingSystemInfo();

            // bundle info
            mBundleVersion = new Version( Application.version );
            // Application.version must parse as System.Version, meaning two to four dot-separated
            // integers; otherwise the Version constructor throws and the rest of Initialize is
            // skipped.
            mBundleVersionLong = new Version( Application.version );

            mBundleIdentifier = Application.identifier;

            IsPhone = EditorTestIsPhone;
        }

        //------------------------------------------
        // Environment
        //------------------------------------------
        public static string DeviceModel
        {
            get { return SystemInfo.deviceModel; }
        }

        public static DeviceType DeviceType
        {
            get { return SystemInfo.deviceType; }
        }

        //------------------------------------------
        // Orientation
        //------------------------------------------
        public static bool IsPortrait()
        {
            // In the editor, orientation comes from the game view: a 600x800 view counts as
            // portrait and a square one does not. On devices it comes from mIsPortrait, which
            // DeviceManagerObject.Update sets from Input.deviceOrientation.
            if ( Application.isEditor )
            {
                return Screen.width < Screen.height;
            }

            return mIsPortrait;
        }

        //------------------------------------------
        // Device
        //------------------------------------------
        public static string IDFV
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }

        public static string IDFA
        {
            // This goes through Instance, so reading IDFA creates the manager if needed. The base
            // _GetIDFA returns the same SystemInfo.deviceUniqueIdentifier as IDFV.
            get { return DeviceManager.Instance._GetIDFA(); }
        }

        public static String OperatingSystemType
        {
            get { return mOperatingSystemType; }
        }

        public static Version OperatingSystemVersion
        {
            get { return mOperatingSystemVersion; }
        }

        public static String OperatingSystemDescription
        {
            get { return SystemInfo.operatingSystem; }
        }

        public static String DisplayOperatingSystemDescription
        {
            get
            {
                // mOperatingSystemType must already be set, so Instance has to have been accessed.
                // The two mobile prefixes get display labels and any other value is shown as
                // stored: type "Android OS" with version 9.0 gives "Android Version 9.0".
                string displaysystemType = mOperatingSystemType;
                if ( mOperatingSystemType.Equals( "iPhone OS" ) )
                {
                    displaysystemType = "iOS Version";
                }
                else if ( mOperatingSystemType.Equals( "Android OS" ) )
                {
                    displaysystemType = "Android Version";
                }

                return displaysystemType + " " + OperatingSystemVersion;
            }
        }

        public static float MemoryFreeMegabytes
        {
            get
            {
                if ( mInstance != null )
                {
                    // Converts bytes to megabytes with one decimal by dividing by 100000,
                    // rounding, then dividing by 10. For example, 1234567 bytes gives 12.34567,
                    // which rounds to 12 and returns 1.2. If the manager has not been created, the
                    // result is 0 and the manager is not created.
                    return Mathf.Round( mInstance._GetMemoryFreeBytes() / 100000.0f ) / 10.0f;
                }
                else
                {
                    return 0;
                }
            }
        }

        public static float MemoryUsedMegabytes
        {
            get
            {
                if ( mInstance != null )
                {
                    // Uses the same one-decimal megabyte conversion as MemoryFreeMegabytes, and
                    // likewise returns 0 without creating the manager.
                    return Mathf.Round( mInstance._GetMemoryUsedBytes() / 100000.0f ) / 10.0f;
                }
                else
                {
                    return 0;
                }
            }
        }

        public static float CPUUsage
        {
            get
            {
                if ( mInstance != null )
                {
                    // Returns the platform's figure unchanged, or 0 without creating the manager.
                    return mInstance._GetCPUUsage();
                }
                else
                {
                    return 0;
                }
            }
        }

        public static int MemoryTotalMegabytes
        {
            get { return SystemInfo.systemMemorySize; }
        }

        public static int DiskSpaceFreeMegabytes
        {
            // DiskSpaceFreeMegabytes, Locale and Country read mInstance rather than Instance, so
            // Instance must have been accessed first. The base versions return -1, null and null.
            get { return mInstance._GetDiskSpaceFreeMegabytes(); }
        }

        public static string Locale
        {
            get { return mInstance._GetLocale(); }
        }

        public static string Country
        {
            get { return mInstance._GetCountry(); }
        }

        // bundle info
        public static String BundleIdentifier
        {
            get { return mBundleIdentifier; }
        }

        public static Version BundleVersion
        {
            get { return mBundleVersion; }
        }

		public static Version BundleVersionLong
		{
			get { return mBundleVersionLong; }
		}

        public static bool HasInternetConnection
        {
            get
            {
                NetworkReachability reachability = Application.internetReachability;
                // LAN reachability means Wi-Fi or cable. Carrier data counts as connected here but
                // not for HasWiFiInternetConnection.
                return reachability == NetworkReachability.ReachableViaLocalAreaNetwork ||
                       reachability == NetworkReachability.ReachableViaCarrierDataNetwork;
            }
        }

        public static bool HasWiFiInternetConnection
        {
            get
            {
                NetworkReachability reachability = Application.internetReachability;
                return reachability == NetworkReachability.ReachableViaLocalAreaNetwork;
            }
        }

        public static Version UnityVersion
        {
            get
            {
                // Keeps only the leading numeric part, up to four dot-separated number groups, so
                // any text after the last number is dropped before parsing; "1.2.3x4" matches
                // "1.2.3".
                System.Text.RegularExpressions.Match formattedVersion = System.Text.RegularExpressions.Regex.Match( Application.unityVersion, @"(?<Major>\d*)\.(?<Minor>\d*)(\.(?<Build>\d*)(\.(?<Revision>\d*))?)?" );

                return new Version( formattedVersion.ToString() );
            }
        }

        //------------------------------------------
        // Audio
        //------------------------------------------
        public static bool IsMusicPlaying
        {
            // The audio members read mInstance directly, so Instance must have been accessed
            // first. The base versions report false and ignore the mix request.
            get { return mInstance._GetIsMusicPlaying(); }
        }

        public static void MixWithBackgroundMusic(bool mix)
        {
            mInstance._MixWithBackgroundMusic(mix);
        }

        public static bool AreHeadphonesConnected
        {
            get { return mInstance._GetAreHeadphonesConnected(); }
        }

        public static bool IsDeviceSilenced
        {
            get { return mInstance._GetIsDeviceSilenced(); }
        }

        //------------------
        // Store
        //------------------
        public static bool IsAmazon
        {
            get
            {
                // Unlike the memory properties, the store checks throw when the manager has not
                // been created yet, instead of returning a default.
                if ( mInstance == null )
                {
                    throw new Exception( "Attempting to call EnvironmentManager.IfAmazon, but it has not yet been instantiated."  );
                }
                return mInstance._GetIsAmazon();
            }
        }

        public static bool IsGoogle
        {
            get
            {
                if ( mInstance == null )
                {
                    throw new Exception( "Attempting to call EnvironmentManager.IsGoogle, but it has not yet been instantiated." );
                }
                return mInstance._GetIsGoogle();
            }
        }

        public static String LocalTime
        {
            get { return DeviceManager._GetLocalTime(); }
        }

        //============= DEVICE SPECIFIC PART STARTS HERE =====================================

        public static void OnFocusChanged( string focused )
        {
            Debug.Log( "OnFocusChanged called with " + focused );

            if ( FocusChangedEvent != null )
            {
                // Any string other than exactly "0" counts as focused, so "1" and "true" both give
                // true.
                FocusChangedEvent( focused != "0" );
            }
        }

        public static void OnHeadphonesConnected( string connected )
        {
            Debug.Log( "OnHeadphonesConnected called with " + connected );

            bool connectedb = false;
            // This is a case-sensitive exact match: only "true" gives true, so "True" or "1"
            // report headphones as disconnected.
            if ( connected.Equals( "true" ) )
                connectedb = true;

            if ( HeadphonesConnectedEvent != null )
            {
                HeadphonesConnectedEvent( connectedb );
            }
        }

		public static void OnWillRotate( string message )
		{
			Debug.Log( "OnWillRotate called with ? "  );

			if ( WillRotate != null )
			{
				WillRotate( message );
			}
		}

		public static void OnEndRotate( string message )
		{
			Debug.Log( "OnEndRotate called with "  );

			if ( EndRotate != null )
			{
				EndRotate( message );
			}
		}

        // Device related
        protected virtual string _GetIDFA()
        {
            string idfa = SystemInfo.deviceUniqueIdentifier;
            return idfa;
        }

        protected virtual int _GetMemoryFreeBytes()
        {
            // The base class returns fixed memory and CPU figures, which flow through
            // MemoryFreeMegabytes, MemoryUsedMegabytes and CPUUsage into the HUDs.
            return 2200000;
        }

        protected virtual int _GetMemoryUsedBytes()
        {
            return 1100000;
        }

        protected virtual float _GetCPUUsage()
        {
			return 34.56f;
        }

        protected virtual int _GetDiskSpaceFreeMegabytes()
        {
            int diskSpaceFreeMb = -1;
            return diskSpaceFreeMb;
        }

        protected virtual string _GetLocale()
        {
            string locale = null;
            return locale;
        }

        protected virtual string _GetCountry()
        {
            string country = null;
            return country;
        }

        protected void _PopulateOperatingSystemInfo()
        {
            mOperatingSystemType = "Unknown";
            String descr = SystemInfo.operatingSystem;
            mOperatingSystemVersion = new Version();
            string version = "0.0.0";

            foreach ( String t in operatingSystemTypes )
            {
                // Prefixes are tried in list order; the first one that matches sets the type and
                // ends the loop.
                if ( SystemInfo.operatingSystem.StartsWith( t ) )
                {
                    mOperatingSystemType = t;
                    
                    // Anything from " /" onward is cut off, and the text after the prefix is the
                    // version: "Android OS 9 / API-28" becomes "Android OS 9", giving the version
                    // text "9".
                    int versionIndex = descr.IndexOf( " /" );
                    if ( versionIndex > -1 )
                    {
                        descr = descr.Substring( 0, versionIndex );
                    }
                    
                    // The start index is the prefix length plus one, to skip the space after the
                    // prefix.
                    version = descr.Substring( t.Length + 1, ( descr.Length - ( t.Length + 1 ) ) );
                    // Version needs at least major.minor, so a single-number version such as "10"
                    // is read as "10.0". An unknown OS keeps "Unknown" and an empty Version.
                    if ( version.IndexOf( '.' ) < 0 )
                    {
                        version += ".0";
                    }
                    mOperatingSystemVersion = new Version( version );
                    break;
                }
            }
        }

        protected virtual bool _GetIsAmazon()
        {
            bool isAmazon = false;
            return isAmazon;
        }

        protected virtual bool _GetIsGoogle()
        {
            bool isGoogle = false;
            return isGoogle;
        }

        private static string _GetLocalTime()
        {
            string localTime = string.Empty;

            // The value is the current UTC time in sortable yyyy-MM-ddTHH:mm:ss form, with "Z"
            // appended to mark UTC.
            localTime = DateTime.UtcNow.ToString( "s" ) + "Z";

            return localTime;
        }

        //------------------
        //Audio Related
        //------------------
        protected virtual bool _GetIsMusicPlaying()
        {
            bool isMusicPlaying = false;
            return isMusicPlaying;
        }

        protected virtual bool _GetAreHeadphonesConnected()
        {
            bool areHeadphonesConnected = false;
            return areHeadphonesConnected;
        }

        protected virtual void _MixWithBackgroundMusic( bool mix )
        {
        }

        protected virtual bool _GetIsDeviceSilenced()
        {
            bool isSilenced = false;
            return isSilenced;
        }

        //------------------
        // Alerts
        //------------------
        protected virtual bool _LaunchApp( string appURLSchema )
        {
            // The base version opens the URL and returns true without checking; its _CanLaunchApp
            // returns false.
            Application.OpenURL( appURLSchema );
            return true;
        }

        protected virtual bool _CanLaunchApp( string appURLSchema )
        {
            return false;
        }

        protected virtual void _ShowSystemAlert( string title, string desc, string oktext )
        {
            Debug.Log( "ShowSystemAlert called." );
        }

        protected virtual void _ShowBusyIndicator( bool show )
        {
            // Logs the static flag, which ShowBusyIndicator has already set to the requested state
            // before calling this.
            Debug.Log( "IsBusyIndicatorOn = " + IsBusyIndicatorOn );
        }

        protected virtual void _ShowCustomBusyIndicator( bool show )
        {
            Debug.Log( "ShowingCustomBusyIndicator = " + show );
        }

        //------------------------------------------
        // Local notification
        //------------------------------------------
        public virtual bool _ScheduleLocalNotification( DateTime fireDate, string message, string alertAction, int badgeNum, string sound )
        {
            Debug.Log( "Editor Local Notif Scheduled = " + message + " Date = " + fireDate );
            // When reached through ScheduleLocalNotification, the Instance getter has already
            // created the DeviceManagerObject that runs the timer. The result is false for a fire
            // date in the past.
            return DeviceManagerObject.Instance.SetUpTestNotif( fireDate, message, alertAction, badgeNum, sound );
        }

        public virtual void _RegisterLocalNotification( bool useAlert, bool useBadge, bool userSound )
        {
            Debug.Log( "RegisterLocalNotification called " );
        }

        public virtual void _CancelAllLocalNotification()
        {
            Debug.Log( "All Editor Local Notif Canceled = " );
            // Cancels every pending simulated notification at once, not a single one.
            DeviceManagerObject.Instance.CancelTestNotif();
        }

        public static void RegisterLocalNotification( bool useAlert, bool useBadge, bool userSound )
        {
            // These static wrappers go through Instance, so the first call creates and initializes
            // the manager.
            DeviceManager.Instance._RegisterLocalNotification( useAlert, useBadge, userSound );
        }

        public static bool ScheduleLocalNotification( DateTime fireDate, string message, string alertAction, int badgeNum = 0, string sound = "" )
        {
            return DeviceManager.Instance._ScheduleLocalNotification( fireDate, message, alertAction, badgeNum, sound );
        }

        public static void CancelAllLocalNotification()
        {
            DeviceManager.Instance._CancelAllLocalNotification();
        }

        public static bool LaunchApp( string appURLSchema )
        {
            return DeviceManager.Instance._LaunchApp( appURLSchema );
        }

        public static bool CanLaunchApp( string appURLSchema )
        {
            return DeviceManager.Instance._CanLaunchApp( appURLSchema );
        }

        public static void ShowSystemAlert( string title, string desc, string oktext )
        {
            DeviceManager.Instance._ShowSystemAlert( title, desc, oktext );
        }

        // Busy Indicator
        public static void ShowBusyIndicator( bool show )
        {
            // Only a change of state is forwarded, and the flag is updated before the call:
            // calling ShowBusyIndicator(true) twice in a row shows the indicator once.
            if ( IsBusyIndicatorOn != show )
            {
                IsBusyIndicatorOn = show;
                DeviceManager.Instance._ShowBusyIndicator( show );
            }
        }

        public static void ShowCustomBusyIndicator( bool show )
        {
            // There is no state check here, so every call is forwarded.
            DeviceManager.Instance._ShowCustomBusyIndicator( show );
        }

        public string GetDeviceInfoString()
        {
            // Builds a multi-line report. It reads Locale, IsMusicPlaying and other members that
            // use mInstance directly, so Instance must have been accessed before this is called.
            return "=================== App Info =====================\n" +
                "\nVersion       = " + BundleVersion +
                "\nBundle ID     = " + BundleIdentifier +
                "\nOS Desc       = " + OperatingSystemDescription +
                "\nOS Type       = " + OperatingSystemType +
                "\nOS Ver        = " + OperatingSystemVersion +
                "\nIDFA          = " + IDFA +
                "\nIDFV          = " + IDFV +
                "\nMem total     = " + MemoryTotalMegabytes +
                "\nIsPhone       = " + IsPhone +
                "\nDeviceModel   = " + DeviceModel +
                "\nDeviceType    = " + DeviceType +
                "\nLocale        = " + Locale +
                "\nCountry       = " + Country +
                "\nUnityVersion  = " + UnityVersion +
                "\n==================================================" +
                "\nDiskSpaceFree = " + DiskSpaceFreeMegabytes +
                "\nMusic Playing = " + IsMusicPlaying + 
                "\nH-phone plug  = " + AreHeadphonesConnected +
                "\nSilenced      = " + IsDeviceSilenced +
                "\nIsPortrait    = " + IsPortrait() +
                "\n==================================================\n";
        }
    }
}
