/*
 * Runs the per-frame side of DeviceManager on the game object that DeviceManager.Instance creates.
 * Each frame it copies the device orientation into DeviceManager.mIsPortrait and flags screen-size
 * changes. Its string-argument methods forward focus, headphone and rotation messages to
 * DeviceManager's static handlers. It also simulates local notifications in the editor with Invoke
 * timers. Awake publishes the component through the static Instance, which the editor notification
 * code in DeviceManager relies on.
 */
using System;
using UnityEngine;
using Pridedex.DeviceManager;

namespace Pridedex.DeviceManager
{
    public class DeviceManagerObject : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; DeviceManager's editor notification methods reach this component through
        /// it.
        /// </summary>
        public static DeviceManagerObject Instance = null;

        /// <summary>
        /// The initial size is captured in Awake (the engine forbids reading Screen during
        /// construction), so the first frame reports no change.
        /// </summary>
        int prevW;
        int prevH;

        void Awake()
        {
            Instance = this;
            prevW = Screen.width;
            prevH = Screen.height;
        }

        protected void Update()
        {
            // FaceUp, FaceDown and Unknown match no case, so the previous orientation is kept.
            switch ( Input.deviceOrientation )
            {
                case DeviceOrientation.LandscapeLeft:
                case DeviceOrientation.LandscapeRight:
                    DeviceManager.mIsPortrait = false;
                    break;

                case DeviceOrientation.PortraitUpsideDown:
                case DeviceOrientation.Portrait:
                    DeviceManager.mIsPortrait = true;
                    break;
            }

            // Cleared every frame and set only when the size differs from the last frame. Readers
            // therefore see true for one frame per change, and only if they run after this Update
            // in that frame.
            DeviceManager.IsScreenSizeChanged = false;
            if ( prevW != Screen.width || prevH != Screen.height )
            {
                prevW = Screen.width;
                prevH = Screen.height;

                DeviceManager.IsScreenSizeChanged = true;
            }
        }

        public bool SetUpTestNotif( DateTime fireDate, string message, string alertAction, int badgeNum, string sound )
        {
            // A past fire date gives a negative delay and is rejected. Otherwise a timer is queued
            // for the remaining seconds, so a date 90 seconds ahead fires after 90 s. The message
            // and other arguments are not stored.
            TimeSpan deltaTime = fireDate - DateTime.Now;
            if ( deltaTime.TotalSeconds < 0.0f )
            {
                Debug.LogError( "Bad Local Notif Fire Date = " + fireDate );
                return false;
            }

            // Invoke and CancelInvoke find the method by this string, so renaming
            // OnLocalNotifTriggered breaks both calls.
            Invoke( "OnLocalNotifTriggered", (float)deltaTime.TotalSeconds );
            return true;
        }

        public void CancelTestNotif()
        {
            CancelInvoke( "OnLocalNotifTriggered" );
        }

        void OnLocalNotifTriggered()
        {
            Debug.LogWarning( "OnLocalNotifTriggered called " );
        }
        // -------------------------

        public void OnFocusChanged( string focused )
        {
            DeviceManager.OnFocusChanged( focused );
        }

        public void OnHeadphonesConnected( string connected )
        {
            DeviceManager.OnHeadphonesConnected( connected );
        }

        public void OnReceivedMemoryWarning()
        {
            Debug.Log( "[EnvironmentManager] RECEIVED LOW MEMORY WARNING!!!" );
            // Only sets the flag; nothing here resets it.
            DeviceManager.MemoryWarningReceived = true;
        }

		public void OnWillRotate( string message )
		{
			DeviceManager.OnWillRotate( message );
		}

		public void OnEndRotate( string message )
		{
			DeviceManager.OnEndRotate( message );
		}
    }
}
