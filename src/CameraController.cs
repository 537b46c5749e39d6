/*
 * Runs a device camera preview inside a menu overlay and hands captured photos to listeners. Start
 * picks the front or rear camera and applies the resolution and framerate settings. It offers the
 * flash button only when flash is supported, then starts the camera. Once the camera has started,
 * the preview is bound to the panel and focus tracking begins. Each capture ends in
 * CapturePhotoCallback, which closes the overlay and raises OnPhotoCaptureComplete. Disabling
 * pauses the camera and destroying releases it.
 */
using System.IO;
using Jigsaw.UI;
using UnityEngine;
using UnityEngine.UI;

using NatCamU.Core;
using NatCamU.Core.UI;
using Utilities = NatCamU.Core.Utilities.Utilities;

public class CameraController : NatCamBehaviour
{
    public NatCamPreview    panel;
    public NatCamFocuser   focuser;
    public Text			flashText;
    public Button		switchCamButton;
    public Button		flashButton;
    public Image		checkIcon;
    public Image		flashIcon;

    /// <summary>
    /// Listeners get the photo, its orientation and "front" or "rear" for the camera that took it.
    /// </summary>
    public delegate void    OnPhotoCaptureCompleteHandler(Texture2D tex, Orientation orientation, string facing);
    public event            OnPhotoCaptureCompleteHandler OnPhotoCaptureComplete;


    private Texture2D photo;

    public override void Start()
    {
        NatCam.Verbose = verbose;
        NatCam.Camera = facing == Facing.Front ? DeviceCamera.FrontCamera : DeviceCamera.RearCamera;
        // With no matching camera, setup stops here, so no preview, flash button or event hookup
        // happens.
        if (!NatCam.Camera ) Utilities.LogError("Active camera is null. Consider changing the facing of the camera");
        else
        {
            NatCam.Camera.SetPreviewResolution(previewResolution);
            NatCam.Camera.SetPhotoResolution(photoResolution);
            NatCam.Camera.SetFramerate(framerate);
            // Flash starts off, and the half-transparent icon marks the off state.
            if (NatCam.Camera.IsFlashSupported)
            {
                flashButton.gameObject.SetActive(true);
                NatCam.Camera.FlashMode = FlashMode.Off;
                flashIcon.color = new Color(1, 1, 1, 0.5f);
            }
            NatCam.Play();
            NatCam.OnStart += OnStart;
            NatCam.OnFrame += OnFrame;
        }
    }

    public override void OnStart()
    {
        panel.Apply(NatCam.Preview, Orientation.Rotation_0);
        focuser.StartTracking();
    }

    private void Update ()
	{

    }

	public void CapturePhoto()
	{
        // In the editor, Yosemite.jpg from streaming assets goes straight to the callback.
        // LoadImage resizes the 1x1 texture to the image's size.
        if (Application.isEditor == true)
		{
			Texture2D photo = new Texture2D (1, 1);
			photo.LoadImage (File.ReadAllBytes(Application.streamingAssetsPath + "/Yosemite.jpg"));
			CapturePhotoCallback (photo, Orientation.Mirror);
		}
		else
		{
			NatCam.CapturePhoto (CapturePhotoCallback);
		}
		// The click sound plays as soon as capture is requested, not when the photo arrives.
		AudioManager.Instance.PlaySoundEffect ("CameraClickSound");
	}

	public void CloseButtonPressed ()
	{
		JigsawMenuManager.Instance.PopOverlay ();
	}

	public void FlashButtonPressed ()
	{
		if (NatCam.IsPlaying)
		{
			// Only Off and On are toggled; any other mode leaves both flash and icon unchanged.
			switch (NatCam.Camera.FlashMode)
			{
			case FlashMode.Off:
				NatCam.Camera.FlashMode = FlashMode.On;
				flashIcon.color = new Color (1, 1, 1, 1);
				break;

			case FlashMode.On:
				NatCam.Camera.FlashMode = FlashMode.Off;
				flashIcon.color = new Color (1, 1, 1, 0.5f);
				break;
			}
		}
	}

	public void SwitchButtonPressed ()
	{
		if (NatCam.IsPlaying)
		{
            // Switch between cameras
            SwitchCamera(-1);
		}
	}

    private void OnDisable()
    {
        NatCam.Pause();
    }

    private void OnDestroy()
    {
        NatCam.Release();
    }

    public void CapturePhotoCallback (Texture2D photo, Orientation orientation)
	{
		// Facing is read when the callback runs, so any camera other than the front one reports
		// "rear".
		string imageFacing = NatCam.Camera == DeviceCamera.FrontCamera ? "front" : "rear";
		// The overlay is popped before listeners run, so handlers see the menu after it closes.
		JigsawMenuManager.Instance.PopOverlay ();
		if (OnPhotoCaptureComplete != null)
		{
			OnPhotoCaptureComplete.Invoke (photo, orientation, imageFacing);
		}
	}
}
