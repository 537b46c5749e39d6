// Stand-in for the NatCam device camera plug-in (NatCamU.Core): the camera behaviour base, the static NatCam
// controller, DeviceCamera and the enums. Play starts the preview on the next frame (OnStart); a photo capture
// waits like the device does, until a test or the host delivers an image file with NatCam.StandInDeliverPhoto.
using System;
using System.IO;
using UnityEngine;

namespace NatCamU.Core
{
    public enum Facing { Rear, Front }

    public enum FlashMode { Auto, On, Off }

    [Flags]
    public enum Orientation { Rotation_0 = 0, Rotation_90 = 1, Rotation_180 = 2, Rotation_270 = 3, Mirror = 8 }

    public class DeviceCamera
    {
        public static readonly DeviceCamera RearCamera = new DeviceCamera();
        public static readonly DeviceCamera FrontCamera = new DeviceCamera();

        internal Vector2 previewResolution = new Vector2(1280, 720);

        public bool IsFlashSupported { get { return this == RearCamera; } }

        public FlashMode FlashMode { get; set; }

        public void SetPreviewResolution(Vector2 resolution) { previewResolution = resolution; }

        /// <summary>
        /// Ignored here, unlike NatCam, which applies the photo resolution and the rate given to
        /// SetFramerate to the camera.
        /// </summary>
        public void SetPhotoResolution(Vector2 resolution) { }

        public void SetFramerate(float framerate) { }

        public static implicit operator bool(DeviceCamera camera) { return camera != null; }
    }

    public static class NatCam
    {
        static Action<Texture2D, Orientation> pendingCapture;

        public static bool Verbose { get; set; }

        public static DeviceCamera Camera { get; set; }

        public static bool IsPlaying { get; private set; }

        public static Texture Preview { get; private set; }

        public static event Action OnStart;

        /// <summary>
        /// Never raised in this stub, unlike NatCam, which raises it for each new preview frame.
        /// </summary>
        public static event Action OnFrame;

        public static void Play()
        {
            PluginStandIn.Record("NatCam.Play");
            IsPlaying = true;
            // The preview is a blank texture of the preview size here, where NatCam fills it with
            // the camera feed.
            Preview = new Texture2D((int)Camera.previewResolution.x, (int)Camera.previewResolution.y);
            PluginStandIn.Later(() =>
            {
                if (IsPlaying) OnStart?.Invoke();
            });
        }

        public static void Pause()
        {
            IsPlaying = false;
        }

        public static void Release()
        {
            IsPlaying = false;
            Preview = null;
            pendingCapture = null;
            OnStart = null;
            OnFrame = null;
        }

        public static void CapturePhoto(Action<Texture2D, Orientation> callback)
        {
            PluginStandIn.Record("NatCam.CapturePhoto");
            pendingCapture = callback;
        }

        /// <summary>Stand-in only: the camera returns the image file at path as the pending photo.</summary>
        public static void StandInDeliverPhoto(string path, Orientation orientation = Orientation.Rotation_0)
        {
            Texture2D photo = new Texture2D(1, 1);
            photo.LoadImage(File.ReadAllBytes(path));
            Action<Texture2D, Orientation> callback = pendingCapture;
            pendingCapture = null;
            callback?.Invoke(photo, orientation);
        }
    }

    public class NatCamBehaviour : MonoBehaviour
    {
        public bool verbose;
        public Facing facing;
        public Vector2 previewResolution = new Vector2(1280, 720);
        public Vector2 photoResolution = new Vector2(1920, 1080);
        public float framerate = 30;

        public virtual void Start() { }

        public virtual void OnStart() { }

        public virtual void OnFrame() { }

        public void SwitchCamera(int camera)
        {
            NatCam.Camera = NatCam.Camera == DeviceCamera.FrontCamera ? DeviceCamera.RearCamera : DeviceCamera.FrontCamera;
            NatCam.Play();
        }
    }
}

namespace NatCamU.Core.UI
{
    public class NatCamPreview : MonoBehaviour
    {
        public void Apply(Texture texture, Orientation orientation)
        {
            UnityEngine.UI.RawImage image = GetComponent<UnityEngine.UI.RawImage>();
            if (image) image.texture = texture;
        }
    }

    public class NatCamFocuser : MonoBehaviour
    {
        public void StartTracking() { PluginStandIn.Record("NatCamFocuser.StartTracking"); }
    }
}

namespace NatCamU.Core.Utilities
{
    public static class Utilities
    {
        public static void LogError(string message) { Debug.LogError(message); }
    }
}
