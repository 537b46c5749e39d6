/*
 * Shows frame rate as a colour-coded HUD label. Update adds each frame's timeScale divided by
 * deltaTime to a running sum and counts the frames. Every frequency seconds, a coroutine started
 * in OnEnable reads the average and sets the text and colour from two minimum thresholds. It then
 * resets the sum and count, so each reading covers only the frames since the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pridedex.HUDManager;

namespace Pridedex.HUDManager
{
    public class HUDFPSUnityGui : HUDUnityGuiBase
    {
        public static HUDFPSUnityGui Instance = null;

        /// <summary>
        /// Lower bounds: a rate at or above GreenMin is green, at or above YellowMin is yellow, and
        /// below that it is red.
        /// </summary>
        public float GreenMin = 45;
        public float YellowMin = 25;

        private float accum;
        private int frames;
        private Coroutine fpsCheck;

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
            fpsCheck = StartCoroutine( FPS() );
        }

        protected void OnDisable()
        {
            // Pairs with OnEnable so that at most one averaging loop runs.
            StopCoroutine( fpsCheck );
        }

        protected override void Update()
        {
            base.Update();

            // Dividing timeScale by deltaTime gives a game-time rate: at 60 real frames per second
            // and timeScale 0.5, each frame adds about 30. A frame with zero deltaTime adds
            // nothing but is still counted, which lowers the average.
            if (Time.deltaTime > 0)
            {
                accum += Time.timeScale / Time.deltaTime;
            }

            frames++;
        }

        public override string GetHUDName()
        {
            return "FPS";
        }

        IEnumerator FPS()
        {
            while ( true )
            {
                // The first reading comes from OnEnable, before any frame has been counted; it is
                // 0 rather than 0/0, which gives NaN.
                float fps = frames > 0 ? ( accum / frames ) : 0;
                // For 30 frames that each added 60, the average is 60 and the label reads "60
                // fps", green with the defaults.
                displayText = Mathf.RoundToInt( fps ) + " fps";

                if ( fps >= GreenMin )
                {
                    this.color = Color.green;
                }
                else if ( fps >= YellowMin )
                {
                    this.color = Color.yellow;
                }
                else
                {
                    this.color = Color.red;
                }

                // Cleared after each reading so the next average starts from the frames that
                // follow.
                accum = 0;
                frames = 0;
                yield return new WaitForSeconds( this.frequency );
            }
        }
    }
}
