/*
 * Shows free memory against the total as a colour-coded HUD label, refreshed by a coroutine while
 * the component is enabled. Each pass reads DeviceManager's free and used megabyte figures and
 * colours the label by two minimum thresholds on the free amount. The text shows free memory over
 * free plus used.
 */
using System.Collections;
using UnityEngine;
using Pridedex.DeviceManager;

namespace Pridedex.HUDManager
{
    public class HUDMemUnityGui : HUDUnityGuiBase
    {
        public static HUDMemUnityGui Instance = null;

        /// <summary>
        /// Lower bounds in megabytes of free memory: at or above GreenMinMem is green, at or above
        /// YellowMinMem is yellow, and below that it is red.
        /// </summary>
        public float GreenMinMem = 100;
        public float YellowMinMem = 50;

        private Coroutine memCheck;

        protected override void Awake()
        {
            base.Awake();

            if ( Instance == null )
            {
                Instance = this;
            }
        }

        protected override void Start()
        {
            base.Start();
        }

        protected void OnEnable()
        {
            memCheck = StartCoroutine( MemCheck() );
        }

        protected void OnDisable()
        {
            StopCoroutine( memCheck );
        }

        public override string GetHUDName()
        {
            return "MEM";
        }

        IEnumerator MemCheck()
        {
            while ( true )
            {
                // Reads 0 when DeviceManager has not been created, because MemoryFreeMegabytes
                // does not create it; that value shows red.
                float fmem = DeviceManager.DeviceManager.MemoryFreeMegabytes;
                if ( fmem >= GreenMinMem )
                {
                    this.color = Color.green;
                }
                else if ( fmem >= YellowMinMem )
                {
                    this.color = Color.yellow;
                }
                else
                {
                    this.color = Color.red;
                }

                this.displayText = "Mem " + fmem;
                // The total is free plus used: 2.2 free and 1.1 used show as "Mem 2.2/3.3", within
                // float printing precision.
                this.displayText += "/" + (fmem + DeviceManager.DeviceManager.MemoryUsedMegabytes);

                yield return new WaitForSeconds( this.frequency );
            }
        }
    }
}
