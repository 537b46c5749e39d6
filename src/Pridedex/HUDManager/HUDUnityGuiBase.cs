/*
 * Draws one draggable, scalable HUD label as an immediate-mode GUI window; subclasses supply the
 * text and colour through displayText and color. Start and Update recompute the window rectangle
 * and font size from the screen size. OnGUI builds the button style on first use and draws the
 * window. Clicking the label sets a flag that the next Update turns into a HUDManager.NextHUD
 * call.
 */
using UnityEngine;

namespace Pridedex.HUDManager
{
    public class HUDUnityGuiBase : MonoBehaviour
    {
        /// <summary>
        /// Size in reference pixels, scaled by CalculateScale; x and y are used only when
        /// forceToLowerLeft is false.
        /// </summary>
        public Rect startRect = new Rect(10, 10, 100, 50);
        public bool allowDrag = true;
        public float frequency = 0.5f;
        public bool forceToLowerLeft = true;
        /// <summary>
        /// This offset is scaled with the rest: -10 at scale 2 puts the window's bottom edge 20
        /// pixels below the screen's bottom edge.
        /// </summary>
        public float offsetFromBottomWhenForcedToLowerLeft = -10;
        /// <summary>
        /// Width, in reference pixels, of the strip on the window's right that the button leaves
        /// free for dragging; Start sets it to 0 when dragging is off.
        /// </summary>
        public float DragWidth = 30;

        protected string displayText = string.Empty;
        protected Color color = Color.white;

        private float curScale = 1;
        private Rect displayRect;
        private GUIStyle style = null;
        private int oldWidth;
        private int oldHeight;
        /// <summary>
        /// Set during the GUI pass when the label is clicked, and cleared by Update, which performs
        /// the switch.
        /// </summary>
        private bool nextHUD = false;

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            if ( allowDrag == false )
                DragWidth = 0;

            CalculateScale();
        }

        protected virtual void Update()
        {
            if ( nextHUD )
            {
                nextHUD = false;
                HUDManager.Instance.NextHUD();
            }

            if ( oldWidth != Screen.width || oldHeight != Screen.height )
            {
                oldWidth = Screen.width;
                oldHeight = Screen.height;
                CalculateScale();
            }
        }

        protected virtual void OnGUI()
        {
            // GUI.skin can only be used inside OnGUI, so the style is built here on first draw,
            // after CalculateScale has sized displayRect for the font.
            if ( style == null )
            {
                CalculateScale();
                style = new GUIStyle( GUI.skin.button );
                style.fontSize = (int)(displayRect.height * 0.6f);
                style.normal.textColor = Color.white;
                style.alignment = TextAnchor.MiddleCenter;
            }

            GUI.color = this.color;

            // All HUDs share window id 0. The returned rectangle includes any drag and keeps that
            // position until a screen-size change recalculates it.
            displayRect = GUI.Window( 0, displayRect, DoMyWindow, string.Empty );
        }

        public virtual string GetHUDName()
        {
            return "BASE";
        }

        protected virtual void CalculateScale()
        {
            // The reference size is 768 high, or 1024 wide in landscape. A 2048x1536 screen gives
            // a scale of 2, so the default 100x50 rect becomes 200x100 with a 60-point font.
            curScale = (float)Screen.height / 768;
            if ( Screen.width > Screen.height )
                curScale = (float)Screen.width / 1024;

            if ( forceToLowerLeft )
            {
                displayRect = new Rect( 0, Screen.height - startRect.height * curScale - (offsetFromBottomWhenForcedToLowerLeft)*curScale,
                                            startRect.width * curScale, startRect.height * curScale );
            }
            else
            {
                displayRect = new Rect( startRect.x, startRect.y, startRect.width * curScale, startRect.height * curScale );
            }

            if ( style != null )
            {
                style.fontSize = (int)(displayRect.height * 0.6f);
            }
        }

        protected virtual void DoMyWindow( int windowID )
        {
            style.normal.textColor = this.color;

            // The button leaves DragWidth scaled pixels on the right, so a press there drags the
            // window instead of switching HUDs.
            if ( GUI.Button( new Rect( 0, 0, displayRect.width - DragWidth * curScale, displayRect.height ), displayText, style ) )
            {
                nextHUD = true;
            }

            if ( allowDrag )
                GUI.DragWindow();
        }
    }
}
