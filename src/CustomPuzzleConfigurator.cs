/*
 * Lets the player pick a custom puzzle picture from the camera, the photo album or the saved
 * history, previews it with cut lines, and starts the puzzle scene. Camera and album pictures are
 * cropped to a centred square and scaled to 1536 pixels by ResizeTexture. Turns and mirroring stay
 * on the preview's RectTransform until Play, when RotateTexture bakes them into the pixels over
 * several frames. OnRotatePuzzleFinished then writes a new picture, with a preview and a
 * thumbnail, to the history folder when saveToHistory is set, sets
 * CurrentPuzzleData.NewPuzzleNameID and loads the scene. The plugin events and the piece-count
 * listener hooked in OnEnable are removed in OnDisable.
 */
using Jigsaw.UI;
using Pridedex.Logging;
using IXTADOR.Core.Data;
using NatCamU.Core;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class CustomPuzzleConfigurator : MonoBehaviour, PrideDex.LazyLayout.ILazyLayoutControllerProtocol {

	[Header("New Game Controller")]
	public NewGameOverlayController Controller;

	[Header("UI Elements"), Space(5)]
	public Button HistoryButton;
	public Button RotateImageButton;
	public Button PlayPuzzleButton;
	public GameObject ProgressBarGroup;
	public Image ProgressBarTop;
	public RawImage PuzzleImage;
	public PuzzleCutlines CutLines;

	[Header("Other Variables"), Space(5)]
	public int CustomRotation;


	/// <summary>
	/// Read and cleared in OnEnable: when set, the picture at CurrentPuzzleData.NewPuzzleNameID
	/// becomes the preview.
	/// </summary>
	public static bool CustomHistorySelected = false;

	private enum ImageSource {
		Camera,
		Album,
		History
	}

	/// <summary>
	/// True after a camera or album pick and false after a history pick; OnRotatePuzzleFinished
	/// writes files only when it is true and otherwise reuses the picked path.
	/// </summary>
	private bool saveToHistory = false;

	private bool isImageMirrored = false;

	/// <summary>
	/// The picture Play will use; a camera or album pick destroys the old one before replacing it,
	/// and RotateTexture swaps in its baked copy.
	/// </summary>
	private Texture2D currentImage = null;

	private DataVar<int> puzzleSize;


	#region MonoBehaviour
	// Use this for initialization
	void Start() {			
		if(HistoryButton != null) {
			// The history button shows only when the folder holds at least one file; GetFiles
			// throws DirectoryNotFoundException if the folder doesn't exist.
			String pathName = string.Format("{0}/{1}/", Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_CUSTOM_HISTORY);
			DirectoryInfo dir = new DirectoryInfo(pathName);
			FileInfo[] info = dir.GetFiles();
			Journal.Log(string.Format("{0}", info.Length));

			if (info.Length > 0) {
				HistoryButton.gameObject.SetActive(true);				
			} else {
				HistoryButton.gameObject.SetActive(false);	
			}
		}
	}

	void OnEnable() {		
		RotateImageButton.gameObject.SetActive(false);
		PrideDex.LazyLayout.LazyLayoutController.Instance.AddListener(this);

		EtceteraAndroidManager.albumChooserSucceededEvent += photoChosenFromAlbum;
		EtceteraAndroidManager.albumChooserCancelledEvent += photoChosenFromAlbumCanceled;
		EtceteraAndroidManager.onRequestPermissionsResultEvent += onPermissionRequestResult;

		// The preview's cut lines follow the piece count that the panel's slider sets.
		puzzleSize = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PUZZLE_SIZE);
		puzzleSize.OnChanged += puzzleSizeChanged;
		// Called once by hand so the cut lines match the current size before any change arrives.
		puzzleSizeChanged(puzzleSize);

		if(CustomHistorySelected) {
			// Taken once, so a later visit doesn't look for a pick that is gone.
			CustomHistorySelected = false;
			recentPicturePicked();
		}
	}

	void OnDisable() {		
		// Each handler added in OnEnable is removed here, so re-enabling the panel doesn't
		// register it twice.
		PrideDex.LazyLayout.LazyLayoutController.Instance.RemoveListener(this);

		EtceteraAndroidManager.albumChooserSucceededEvent -= photoChosenFromAlbum;
		EtceteraAndroidManager.albumChooserCancelledEvent -= photoChosenFromAlbumCanceled;
		EtceteraAndroidManager.onRequestPermissionsResultEvent -= onPermissionRequestResult;
		puzzleSize.OnChanged -= puzzleSizeChanged;
	}

	private void puzzleSizeChanged(DataVar<int> value) {
		CutLines.UpdateCutLines(value.Value);
	}
	#endregion

	/// <summary>
	/// Adds a quarter turn, wrapping 270 + 90 = 360 to 0, and turns the preview 90 degrees
	/// clockwise (negative z), the same direction SelectImage and OrientationChangedFromRotation
	/// use.
	/// </summary>
	public void OnRotateImageButton() {
		CustomRotation += 90;
		CustomRotation %= 360;

		//Added 11/15/18 to keep rotation consistent
		PuzzleImage.GetComponent<RectTransform>().Rotate(new Vector3(0, 0, -90));
	}
				
	/// <summary>
	/// Coroutine that writes textureToRotate into destTexture, flipped horizontally when mirrored
	/// and then turned clockwise by rotation. Both are treated as squares of the source's width.
	/// Mirrored cases equal that flip followed by the turn, so the baked pixels match the preview's
	/// scale and rotation.
	/// </summary>
	IEnumerator RotateTexture(Texture2D textureToRotate, Texture2D destTexture, bool mirrored, float rotation) {		
		ProgressBarGroup.SetActive(true);
		int texturesize = textureToRotate.width;
		
		if(mirrored) {
			switch((int)rotation) {
				default:
				case 0:
					for (int i = 0; i < texturesize; i++) {
						for (int j = 0; j < texturesize; j++) {
							destTexture.SetPixel(i, j, textureToRotate.GetPixel(texturesize - i - 1, j));
						}
						// Yields a frame every texturesize / 10 rows to update the bar, so
						// texturesize must be at least 10. With 1536 that is i = 0, 153, ...,
						// 1530, and the bar stops near 0.797 until OnRotatePuzzleFinished sets 1.
						if ( i % (texturesize / 10) == 0 ) {
							ProgressBarTop.fillAmount = ((float)i / (float)texturesize) * 0.8f;
							yield return null;
						}
					}
				break;
				
				case 90:
					for (int i = 0; i < texturesize; i++) {
						for (int j = 0; j < texturesize; j++) {
							// Flip plus a clockwise quarter turn is a transpose: for n = 4,
							// dest(1, 3) reads src(3, 1).
							destTexture.SetPixel(i, j, textureToRotate.GetPixel(j, i));
						}
						if ( i % (texturesize / 10) == 0 ) {
							ProgressBarTop.fillAmount = ((float)i / (float)texturesize) * 0.8f;
							yield return null;
						}
					}
				break;

				case 180:
					for (int i = 0; i < texturesize; i++) {
						for (int j = 0; j < texturesize; j++) {
							destTexture.SetPixel(i, j, textureToRotate.GetPixel(i, texturesize - j - 1));
						}
						if ( i % (texturesize / 10) == 0 ) {
							ProgressBarTop.fillAmount = ((float)i / (float)texturesize) * 0.8f;
							yield return null;
						}
					}
				break;

				case 270:
					for (int i = 0; i < texturesize; i++) {					
						for (int j = 0; j < texturesize; j++) {
							// Flip plus a 270 degree turn sends source (x, y) to (n-1-y, n-1-x);
							// for n = 4, dest(0, 1) reads src(2, 3).
							destTexture.SetPixel(i, j, textureToRotate.GetPixel(texturesize - j - 1, texturesize - i - 1));
						}
						if ( i % (texturesize / 10) == 0 ) {
							ProgressBarTop.fillAmount = ((float)i / (float)texturesize) * 0.8f;
							yield return null;
						}
					}
				break;
			}
		} else {
			switch((int)rotation) {
				default:
				case 0:
					// PlayPuzzleButtonPressed returns early for an unturned, unmirrored picture,
					// so this branch runs only for a rotation other than 90, 180 or 270, and it
					// copies the pixels unchanged.
					destTexture.SetPixels32(textureToRotate.GetPixels32());
					Journal.LogError("NO CHANGE SHOULD BE BLOCKED!");
				break;

				case 90:
					for (int i = 0; i < texturesize; i++) {
						for (int j = 0; j < texturesize; j++) {
							// Clockwise quarter turn in texture space, whose origin is
							// bottom-left: source (x, y) lands at (y, n-1-x), so for n = 4 the
							// bottom-right pixel (3, 0) moves to (0, 0).
							destTexture.SetPixel(i, j, textureToRotate.GetPixel(texturesize - j - 1, i));
						}
						if ( i % (texturesize / 10) == 0 ) {
							ProgressBarTop.fillAmount = ((float)i / (float)texturesize) * 0.8f;
							yield return null;
						}
					}
				break;

				case 180:					
					for (int i = 0; i < texturesize; i++) {
						for (int j = 0; j < texturesize; j++) {
							destTexture.SetPixel(i, j, textureToRotate.GetPixel(texturesize - i - 1, texturesize - j - 1));
						}
						if ( i % (texturesize / 10) == 0 ) {
							ProgressBarTop.fillAmount = ((float)i / (float)texturesize) * 0.8f;
							yield return null;
						}
					}
				break;

				case 270:					
					for (int i = 0; i < texturesize; i++) {
						for (int j = 0; j < texturesize; j++) {
							destTexture.SetPixel(i, j, textureToRotate.GetPixel(j, texturesize - i - 1));
						}
						if ( i % (texturesize / 10) == 0 ) {
							ProgressBarTop.fillAmount = ((float)i / (float)texturesize) * 0.8f;
							yield return null;
						}
					}
				break;
			}
		}
		
		// Apply uploads the SetPixel writes; without it the preview would still show the unchanged
		// pixels.
		destTexture.Apply();		
		currentImage = destTexture;
		// The pixels now hold the turn and mirror, so a second Play doesn't bake them again.
		CustomRotation = 0;
		isImageMirrored = false;

		UpdateImage(currentImage);
		
		GameObject.Destroy(textureToRotate);

		StartCoroutine(OnRotatePuzzleFinished());
	}

	/// <summary>
	/// Files are named from CUSTOM_IMAGE_COUNT: with a count of 3 it writes Custom_Image_3.jpg,
	/// Preview-Custom_Image_3.jpg and Thumb-Custom_Image_3.jpg under CustomHistory. It then raises
	/// the count to 4, so the next save doesn't overwrite them.
	/// </summary>
	public IEnumerator OnRotatePuzzleFinished() {
		DataVar<int> imageCount = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.CUSTOM_IMAGE_COUNT, true);

		string filePath = string.Format("{0}/{1}/{2}_{3}.jpg", Application.persistentDataPath, "CustomHistory", "Custom_Image", imageCount.Value);

		if(saveToHistory) {
			CurrentPuzzleData.NewPuzzleNameID = filePath;

			var bytes = currentImage.EncodeToJPG();
			try {
				File.WriteAllBytes(filePath, bytes);
				Journal.Log("Writing image to location " + filePath);
				
				// Create preview image 
				Texture2D newTexture = ResizeTexture(currentImage, 500, 500);
				var previewBytes = newTexture.EncodeToJPG();

				// Thumbnail for history
				Texture2D thumbTexture = ResizeTexture(currentImage, 200, 200);
				var thumbBytes = thumbTexture.EncodeToJPG();

				string destRootname = string.Format("{0}/{1}/{2}", Application.persistentDataPath, "CustomHistory", "Preview-Custom_Image_" + imageCount.Value + ".jpg");
				string thumbRootname = string.Format("{0}/{1}/{2}", Application.persistentDataPath, "CustomHistory", "Thumb-Custom_Image_" + imageCount.Value + ".jpg");
				
				File.WriteAllBytes(destRootname, previewBytes);
				File.WriteAllBytes(thumbRootname, thumbBytes);

				// Raised only after all three writes succeed; a throw skips it, so the same number
				// is used again next time.
				imageCount.Value++;

				Journal.Log(string.Format("{0}", imageCount));

				GameObject.Destroy(newTexture);
				GameObject.Destroy(thumbTexture);
			} catch {
				Journal.Log("Failed to write byte[] to CustomHistory");
				// Nothing to play from, so the screen stays and Play may be pressed again.
				ProgressBarGroup.SetActive(false);
				yield break;
			}
		} else {
			// Stripping the prefix points a preview path at its full-size file, e.g.
			// .../Preview-Custom_Image_3.jpg becomes .../Custom_Image_3.jpg.
			filePath = CurrentPuzzleData.NewPuzzleNameID;
			filePath = filePath.Replace("Preview-", string.Empty);
			CurrentPuzzleData.NewPuzzleNameID = filePath;
		}

		ProgressBarTop.fillAmount = 1f;

		yield return null;					
		JigsawGameActions.LoadSceneStatic(JigsawConstants.Scenes.PUZZLE);		
	}

	/// <summary>
	/// Crops the centred square of src's shorter side and scales it to destWidth by destHeight in a
	/// new texture. For 1920 x 1080, squareSize is 1080 and texOffsetX is (1920 - 1080) / 2 = 420,
	/// so columns 420 to 1499 are kept. A square source has both offsets 0.
	/// </summary>
	private Texture2D ResizeTexture(Texture2D src, int destWidth, int destHeight, bool destroySource = false) {
		// +++ Resize to fit square frame +++
		var width = src.width;
		var height = src.height;
		var squareSize = width <= height ? width : height;
		var longerSide = width <= height ? height : width;
		var texOffsetX = width >= height ? (longerSide - squareSize) / 2 : 0;
		var texOffsetY = height > width ? (longerSide - squareSize) / 2 : 0;
		// Graphics.CopyTexture needs compatible formats, so the square takes src's format.
		var squareTexture = new Texture2D(squareSize, squareSize, src.format, false);		
		
		Graphics.CopyTexture(
			src,
			0, 0,
			texOffsetX, texOffsetY,
			squareSize, squareSize,
			squareTexture,
			0, 0,
			0, 0
		);
		squareTexture.Apply(); // This step is important - without it, calling Resize() on it throws and exception

		// Now image is in a square texture
		// --- Resize to fit square frame ---
		ProgressBarTop.fillAmount = 0.5f;

		// If it's a freshly taken image from the camera, kill it.
		if(destroySource) {
			GameObject.Destroy(src);
		}

		// Resize the texture properly
		var rt = RenderTexture.GetTemporary(destWidth, destHeight);
		rt.useMipMap = false;
		rt.filterMode = FilterMode.Bilinear;
		RenderTexture.active = rt;
		Graphics.Blit(squareTexture, rt);
		squareTexture.Resize(destWidth, destHeight);
		squareTexture.ReadPixels(new Rect(0, 0, destWidth, destHeight), 0, 0);
		ProgressBarTop.fillAmount = 1f;
		squareTexture.Apply();

		GameObject.Destroy(rt);
		RenderTexture.active = null;
		return squareTexture;
	}

	/// <summary>
	/// Scale and rotation are reset first because Rotate adds to the current rotation; then the
	/// flip and the clockwise turn are applied.
	/// </summary>
	public void SelectImage(Texture2D image, float rotation = 0.0f, bool mirrored = false) {
		PuzzleImage.GetComponent<RectTransform>().localScale = Vector2.one;
		PuzzleImage.GetComponent<RectTransform>().localRotation = Quaternion.identity;

		PuzzleImage.GetComponent<RectTransform>().localScale = mirrored ? new Vector2(-1, 1) : Vector2.one;
		PuzzleImage.GetComponent<RectTransform>().Rotate(new Vector3(0, 0, -rotation));

		PuzzleImage.texture = image;
		PuzzleImage.gameObject.SetActive(true);
		CutLines.gameObject.SetActive(true);
	}

	public void UpdateImage(Texture2D image) {
		if(PuzzleImage != null) {
			// Fix 9/24/18 - Not sure why but these values were somehow reset
			PuzzleImage.GetComponent<RectTransform>().localScale = Vector2.one;
			PuzzleImage.GetComponent<RectTransform>().localRotation = Quaternion.identity;

			PuzzleImage.texture = image;
		}
	}

	#region Button Callbacks
	/// <summary>
	/// Starts the camera flow with no pending turn or mirror. On a device without camera permission
	/// it only asks for it, and onPermissionRequestResult opens the camera once it is granted; the
	/// editor skips the check.
	/// </summary>
	public void TakePicture() {
		CustomRotation = 0;
		isImageMirrored = false;

		if(!Application.isEditor) {
			if( !EtceteraAndroid.checkSelfPermission( "android.permission.CAMERA" ) ) {
				int reqNumber = 55555;

				EtceteraAndroid.requestPermissions(new string[] {"android.permission.CAMERA"}, reqNumber);

				return;
			}
		}

		DataVar<int> imageCount = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.CUSTOM_IMAGE_COUNT, true);
		
		// Used for analytic tracking
		String fileKey = "custom_image_{0}";
		// The post-increment formats the current count, then advances CUSTOM_IMAGE_COUNT, the same
		// counter OnRotatePuzzleFinished names history files with.
		String savedKey = string.Format(fileKey, imageCount.Value++);

		Journal.Log("Custom image = " + savedKey);

		GameObject obj = JigsawMenuManager.Instance.PushOverlay("Overlay_CAMERA", true);
		CameraController controller = obj.GetComponent<CameraController>();
		controller.OnPhotoCaptureComplete += OnPhotoCaptureComplete;
	}

	/// <summary>
	/// Turns a captured photo into the 1536-pixel square current picture, records its orientation
	/// as a pending turn and mirror, and shows it with the rotate button; a null photo changes
	/// nothing.
	/// </summary>
	public void OnPhotoCaptureComplete(Texture2D photo, Orientation orientation, string facing) {
		if(photo != null) {
			if( (orientation & Orientation.Mirror) == Orientation.Mirror && !Application.isEditor) {
				isImageMirrored = true;
			}
			int puzzleTargetSize = 1536;

			if(isImageMirrored) {
				orientation -= 8;
			}
			Texture2D newTexture = ResizeTexture(photo, puzzleTargetSize, puzzleTargetSize, true);

			saveToHistory = true;
			Journal.Log("orientation status: " + (int)orientation + " by camera: " + facing);
			// An orientation that matches none of the four cases leaves CustomRotation as it was.
			switch(orientation) {				
				case Orientation.Rotation_0:
					CustomRotation = 0;
				break;

				case Orientation.Rotation_90:
					CustomRotation = 90;
				break;

				case Orientation.Rotation_180:
					CustomRotation = 180;
				break;

				case Orientation.Rotation_270:
					CustomRotation = 270;
				break;
			}

			if(currentImage != null) {
				Destroy(currentImage);
				currentImage = null;
			}
			
			// A front camera toggles the mirror state again, so a front photo that also carries
			// the Mirror flag toggles twice; the editor skips both toggles.
			if(facing == "front" && !Application.isEditor) {
				isImageMirrored = !isImageMirrored;
			}

			currentImage = newTexture;
			SelectImage(currentImage, CustomRotation, isImageMirrored);
			PlayPuzzleButton.interactable = true;
			RotateImageButton.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The loading cover stays up until the plugin answers through the events hooked in OnEnable,
	/// when photoChosen or photoChooseCanceled removes it.
	/// </summary>
	public void ChoosePicture() {
		EtceteraAndroid.promptForPictureFromAlbum(ImageSource.Camera.ToString());
		Jigsaw.UI.JigsawMenuManager.Instance.ShowLoading(true);
	}
	#endregion

	#region Image Select Callbacks
	/// <summary>
	/// Loads the file as the new current picture, squared and scaled to 1536 pixels, marks it for
	/// saving and pops an overlay. A missing file leaves no picture and pops nothing.
	/// </summary>
	private void photoChosen(string filePath, ImageSource source) {
		Journal.LogError("Chosen = " + filePath);
		// The answer, found or not, takes down the loading cover that ChoosePicture put up.
		Jigsaw.UI.JigsawMenuManager.Instance.ShowLoading(false);
		if(currentImage != null) {
			Destroy(currentImage);
			currentImage = null;
		}

		currentImage = new Texture2D(1, 1);
		if(File.Exists(filePath)) {
			byte[] bytes = File.ReadAllBytes(filePath);
			Texture2D tempTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);    
			tempTexture.LoadImage(bytes);
			int puzzleTargetSize = 1536;
			Texture2D newTexture = ResizeTexture(tempTexture, puzzleTargetSize, puzzleTargetSize, true);
			Destroy(currentImage);
			currentImage = newTexture;
			SelectImage(currentImage);

			saveToHistory = true;
			PlayPuzzleButton.interactable = true;
			RotateImageButton.gameObject.SetActive(false);
		} else {
			Journal.Log("No such file - " + filePath);
			// The earlier picture was destroyed above, so Play has nothing left to play.
			PlayPuzzleButton.interactable = false;
			return;
		}
		
		Jigsaw.UI.JigsawMenuManager.Instance.PopOverlay();
	}

	private void photoChooseCanceled() {
		Jigsaw.UI.JigsawMenuManager.Instance.ShowLoading(false);
	}

	private void photoChosenFromAlbum(string filePath) {
		CustomRotation = 0;
		isImageMirrored = false;

		photoChosen(filePath, ImageSource.Album);
	}

	private void photoChosenFromAlbumCanceled() {
		photoChooseCanceled();
	}

	/// <summary>
	/// Shows the history picture as it is, without resizing, and clears saveToHistory so Play
	/// reuses that file instead of writing a copy; a missing file is only logged.
	/// </summary>
	private void recentPicturePicked() {		
		Journal.Log("Picked image at path " + CurrentPuzzleData.NewPuzzleNameID);		
		if(File.Exists(CurrentPuzzleData.NewPuzzleNameID)) {						
			Texture2D texture = ImageScrambler.CreateTextureFromFile(CurrentPuzzleData.NewPuzzleNameID);
			SelectImage(texture);
			currentImage = texture;
			saveToHistory = false;
			PlayPuzzleButton.interactable = true;
			RotateImageButton.gameObject.SetActive(false);
		} else {
			Journal.LogError("Picked image at path NOT FOUND " + CurrentPuzzleData.NewPuzzleNameID);
		}
	}

	/// <summary>
	/// With no pending turn or mirror the picture is used as it is; otherwise RotateTexture bakes
	/// them into a new texture of the same size before OnRotatePuzzleFinished runs.
	/// </summary>
	public void PlayPuzzleButtonPressed() {
		if(!isImageMirrored && CustomRotation == 0f) {
			ProgressBarTop.fillAmount = 1f;
			StartCoroutine(OnRotatePuzzleFinished());
			Journal.Log("NO CHANGE");
			return;
		}

		var tempTexture = new Texture2D(currentImage.width, currentImage.height); 		
		StartCoroutine(RotateTexture(currentImage, tempTexture, isImageMirrored, (float)CustomRotation));
	}
	#endregion

	#region Permission handlers
	/// <summary>
	/// Walks the parallel permissions and grantResults arrays, matching the camera name in lower
	/// case. A grant repeats the rest of TakePicture so the camera opens without a second tap; a
	/// denial is only logged.
	/// </summary>
	public void onPermissionRequestResult(EtceteraAndroidManager.PermissionsResult result) {
		Journal.Log("PERMISSIONS RESULTS CALLBACK START");
		for(int i = 0; i < result.permissions.Length; i++) {		
			Journal.Log(result.permissions[i] + " " + result.grantResults[i]);			
			if(result.permissions[i].ToLower() == "android.permission.camera") {
				if(result.grantResults[i]) {
					Journal.Log("permission granted, to camera");		

					DataVar<int> imageCount = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.CUSTOM_IMAGE_COUNT, true);
					// Used for analytic tracking
					String fileKey = "custom_image_{0}";
					String savedKey = string.Format(fileKey, imageCount.Value++);

					Journal.Log("Custom image = " + savedKey);

					GameObject obj = JigsawMenuManager.Instance.PushOverlay("Overlay_CAMERA", true);
					CameraController controller = obj.GetComponent<CameraController>();
					controller.OnPhotoCaptureComplete += OnPhotoCaptureComplete;
				} else if(!result.grantResults[i]) {
					Journal.Log("permission request denied");
				} 
			}
		}	
	} 
	#endregion

	#region PrideDex.LazyLayout.ILazyLayoutControllerProtocol
	/// <summary>
	/// Reapplies the mirror scale and sets the rotation to CustomRotation clockwise, as
	/// SelectImage shows it, after a layout change.
	/// </summary>
	public void OrientationChangedFromRotation() {
		int horizMirror = isImageMirrored ? -1 : 1;
		PuzzleImage.GetComponent<RectTransform>().localScale = new Vector2(horizMirror, 1);
		PuzzleImage.GetComponent<RectTransform>().localRotation = Quaternion.Euler(0, 0, -CustomRotation);
	}
	#endregion
}
