using System.Collections.Generic;
using UnityEngine;

namespace PrideDex.LazyLayout
{
	public enum Orientation
	{
		None,
		Portrait,
		Landscape,
		PortraitAndLandscape
	}

	public interface ILazyLayoutControllerProtocol
	{
		void OrientationChangedFromRotation ();
	}

	/// <summary>
	/// Told before the ILazyLayoutControllerProtocol listeners.
	/// </summary>
	public interface ILazyLayoutControllerEarlyProtocol
	{
		void EarlyOrientationChangedFromRotation ();
	}

	/// <summary>
	/// The scene's layout controller: loads layout prefabs, answers the device's orientation and
	/// class, and tells its listeners when the screen turns. The reference resolution is the
	/// canvas size of the short side (X) and the long side (Y).
	/// </summary>
	public class LazyLayoutController : MonoBehaviour
	{
		public int referenceResolutionX = 768;
		public int referenceResolutionY = 1024;

		private static LazyLayoutController _instance;
		private List<ILazyLayoutControllerProtocol> listeners = new List<ILazyLayoutControllerProtocol> ();
		private List<ILazyLayoutControllerEarlyProtocol> earlyListeners = new List<ILazyLayoutControllerEarlyProtocol> ();
		private bool wasPortrait;

		/// <summary>
		/// The controller in the loaded scene. A destroyed one is kept until another is found, so
		/// listeners removing themselves while the scene is torn down still reach it.
		/// </summary>
		public static LazyLayoutController Instance
		{
			get
			{
				if (_instance == null)
				{
					LazyLayoutController found = (LazyLayoutController)FindObjectOfType (typeof(LazyLayoutController));
					if (found != null)
					{
						_instance = found;
					}
				}
				return _instance;
			}
		}

		public static bool IsPortrait ()
		{
			return Screen.height >= Screen.width;
		}

		public static bool IsLandscape ()
		{
			return !IsPortrait ();
		}

		/// <summary>
		/// A screen of 7 inches across or more is a tablet.
		/// </summary>
		public static bool IsTablet ()
		{
			float w = Screen.width / DPIManager.GetDPIW ();
			float h = Screen.height / DPIManager.GetDPIH ();
			return Mathf.Sqrt (w * w + h * h) >= 7f;
		}

		void Awake ()
		{
			wasPortrait = IsPortrait ();
		}

		void Update ()
		{
			if (wasPortrait == IsPortrait ())
			{
				return;
			}
			wasPortrait = IsPortrait ();

			foreach (ILazyLayoutControllerEarlyProtocol listener in earlyListeners.ToArray ())
			{
				listener.EarlyOrientationChangedFromRotation ();
			}
			foreach (ILazyLayoutControllerProtocol listener in listeners.ToArray ())
			{
				listener.OrientationChangedFromRotation ();
			}
		}

		public void AddListener (ILazyLayoutControllerProtocol listener)
		{
			if (!listeners.Contains (listener))
			{
				listeners.Add (listener);
			}
		}

		public void RemoveListener (ILazyLayoutControllerProtocol listener)
		{
			listeners.Remove (listener);
		}

		public void AddEarlyListener (ILazyLayoutControllerEarlyProtocol listener)
		{
			if (!earlyListeners.Contains (listener))
			{
				earlyListeners.Add (listener);
			}
		}

		public void RemoveEarlyListener (ILazyLayoutControllerEarlyProtocol listener)
		{
			earlyListeners.Remove (listener);
		}

		/// <summary>
		/// The canvas size: the short side matches referenceResolutionX.
		/// </summary>
		public Vector2 GetCanvasSize ()
		{
			float scale = (float)referenceResolutionX / Mathf.Min (Screen.width, Screen.height);
			return new Vector2 (Screen.width * scale, Screen.height * scale);
		}

		/// <summary>
		/// A live copy of the prefab at path under parent, named prefabName or else path. A copy
		/// carrying a LazyLayoutHelper is marked as added, so popping it destroys it.
		/// </summary>
		public GameObject LoadPrefab (string path, Transform parent, bool show, string prefabName = "")
		{
			GameObject prefab = Resources.Load<GameObject> (path);
			if (prefab == null)
			{
				Pridedex.Logging.Journal.LogError (this, "No layout prefab " + path);
				return null;
			}

			GameObject go = Instantiate (prefab, parent);
			go.name = string.IsNullOrEmpty (prefabName) ? path : prefabName;
			LazyLayoutHelper helper = go.GetComponent<LazyLayoutHelper> ();
			if (helper != null)
			{
				helper.IsAddedPrefab = true;
			}
			go.SetActive (show);
			return go;
		}

		/// <summary>
		/// The component T of the prefab asset at path, for use as a template.
		/// </summary>
		public T loadPrefab<T> (string path) where T : Component
		{
			return Resources.Load<GameObject> (path).GetComponent<T> ();
		}
	}

	/// <summary>
	/// Marks an object the layout system handles; IsAddedPrefab is set on copies made by
	/// LoadPrefab, and left false on objects placed in the scene.
	/// </summary>
	public class LazyLayoutHelper : MonoBehaviour
	{
		[HideInInspector]
		public bool IsAddedPrefab = false;
	}
}
