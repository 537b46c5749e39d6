/*
 * Shows the app's bundle version as a HUD label that is built once and then kept.
 */
using UnityEngine;
using Pridedex.DeviceManager;

namespace Pridedex.HUDManager
{
    public class HUDVerUnityGui : HUDUnityGuiBase
    {
        public static HUDVerUnityGui Instance = null;

        protected override void Awake()
        {
            base.Awake();

            if ( Instance == null )
            {
                Instance = this;
            }
        }

        public override string GetHUDName()
        {
            return "VER";
        }

        private string GetEnvironmentName()
        {
            return "P";
        }

        protected override void Update()
        {
            base.Update();

            // The label is filled only while it is empty, so it is computed once. Version 1.2.3
            // gives "V1.2.3P". If DeviceManager has not initialized, BundleVersionLong is an empty
            // Version printed as "0.0", and "V0.0P" is kept.
            if ( string.IsNullOrEmpty( displayText ) )
            {
                displayText = DeviceManager.DeviceManager.BundleVersionLong.ToString();
                if ( ! string.IsNullOrEmpty( displayText ) )
                {
                    displayText = "V" + displayText + GetEnvironmentName();
                }
            }
        }
    }
}
