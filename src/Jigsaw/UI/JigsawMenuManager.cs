using System;
using UnityEngine;
using IXTADOR.Core;
using Oblebex.UnityComponents;

namespace Jigsaw.UI
{
    /// <summary>
    /// The game's MenuManager: adds the loading cover and the alert pop-up, and hands the back key
    /// to the top overlay, else to the current panel above the root.
    /// </summary>
    public class JigsawMenuManager : MenuManager
    {
        public const string ALERT_OVERLAY = "Overlay_ALERT";

        [Header("Loading")]
        public GameObject LoadingOverlay;

        public static new JigsawMenuManager Instance
        {
            get { return MenuManager.Instance as JigsawMenuManager; }
        }

        void Awake()
        {
            OnBackButtonPressed += delegate
            {
                // Like a tap, the key waits until a panel's transition has ended: a pop in the
                // middle of a push would leave the panel under it hidden.
                if (!GetComponentInParent<CanvasGroup>().interactable)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(CurrentOverlay))
                {
                    // The top overlay takes the key first: an overlay's own back handler closes it
                    // itself, else it is popped. Nothing else hears this key press.
                    Transform overlay = OverlaysFolder.transform.Find(CurrentOverlay);
                    IBackButtonHandler handler = overlay == null ? null : overlay.GetComponent<IBackButtonHandler>();
                    if (handler != null)
                    {
                        handler.OnBackButtonPressed();
                    }
                    else
                    {
                        PopOverlay();
                    }
                    Input.ResetInputAxes();
                }
                else if (CurrentMenuObject != null && !IsRootPanel())
                {
                    // The root panel is not popped.
                    CurrentMenuObject.OnBackButtonPressed();
                }
            };
        }

        public void ShowLoading(bool show)
        {
            LoadingOverlay.SetActive(show);
            if (show)
            {
                LoadingOverlay.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Pushes the alert overlay; its button pops it, then runs onOk.
        /// </summary>
        public void ShowAlertPopup(string title, Action onOk, string description = "", string okText = "Ok")
        {
            GameObject alert = PushOverlay(ALERT_OVERLAY);
            // PushOverlay refuses a second alert while one is open.
            if (alert == null)
            {
                return;
            }

            alert.GetComponent<SimplePopUp>().SetupAlert(title, delegate
            {
                PopOverlay();
                if (onOk != null)
                {
                    onOk();
                }
            }, description, okText);
        }
    }
}
