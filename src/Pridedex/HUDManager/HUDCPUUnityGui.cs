/*
 * Shows CPU usage as a colour-coded HUD label, refreshed by a coroutine while the component is
 * enabled. Each pass reads DeviceManager.CPUUsage, rounds it to one decimal, and picks green,
 * yellow or red from the two thresholds. It then writes the text and colour that HUDUnityGuiBase
 * draws.
 */
using System.Collections;
using UnityEngine;
using Pridedex.DeviceManager;

namespace Pridedex.HUDManager
{
    public class HUDCPUUnityGui : HUDUnityGuiBase
    {
        /// <summary>
        /// Holds the first instance to wake; later instances leave it unchanged.
        /// </summary>
        public static HUDCPUUnityGui Instance = null;

        /// <summary>
        /// Upper bounds in percent: a value at or below GreenMax is green, at or below YellowMax is
        /// yellow, and above that it is red.
        /// </summary>
        public float GreenMax = 10;
        public float YellowMax = 20;

        private Coroutine cpuCheck;

        protected override void Awake()
        {
            base.Awake();

            if ( Instance == null )
            {
                Instance = this;
            }
        }

        void OnEnable()
        {
            cpuCheck = StartCoroutine( CPUCheck() );
        }

        void OnDisable()
        {
            // Stops the loop started in OnEnable: disabling only this component does not stop its
            // coroutines, so each re-enable would add another loop.
            StopCoroutine( cpuCheck );
        }

        public override string GetHUDName()
        {
            return "CPU";
        }

        IEnumerator CPUCheck()
        {
            while ( true )
            {
                // Rounds to one decimal: 34.56 becomes 345.6, rounds to 346, and ends as about
                // 34.6, which shows red with the default thresholds. The reading is 0 when
                // DeviceManager has not been created.
                float cpu = Mathf.Round(DeviceManager.DeviceManager.CPUUsage * 10)*.1f;
                if ( cpu <= GreenMax )
                {
                    this.color = Color.green;
                }
                else if ( cpu <= YellowMax )
                {
                    this.color = Color.yellow;
                }
                else
                {
                    this.color = Color.red;
                }

                this.displayText = "CPU:" + cpu + "%";

                // WaitForSeconds uses scaled time, so the label stops refreshing while
                // Time.timeScale is 0.
                yield return new WaitForSeconds( this.frequency );
            }
        }
    }
}
