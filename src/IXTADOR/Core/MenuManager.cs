/*
 * Drives navigation between menu panels and overlays. Panels live on a stack of names, and only
 * the top one stays shown. Each push loads or reuses a panel instance and registers it by name in
 * a dictionary. Each pop destroys the top instance and re-shows the one beneath it. Overlays sit
 * on their own stack above the panels, together with a shared dimmer that each overlay's settings
 * configure. A parent CanvasGroup is made non-interactive while a panel change is in progress and
 * restored when the change finishes. The Escape key is forwarded to the back-button event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Pridedex.Logging;

using UnityEngine.UI;

namespace IXTADOR.Core
{
	/*
	* MenuManager
  * 
  * Intended to be treated as a more or less self-contained FSM that handles custom animations and rendering passes
  * for a list of menu-type panels, consisting of additive and non-additive.
	* 
	*/
	public class MenuManager : MonoBehaviour
	{
		public delegate void OnEscapeKeyDownHandler();

		public event OnEscapeKeyDownHandler OnBackButtonPressed;

		private static MenuManager _instance;
		/// <summary>
		/// Finds and caches the first MenuManager in the scene on first use. It logs a warning and
		/// returns null if there is none.
		/// </summary>
		public static MenuManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = (MenuManager)FindObjectOfType(typeof(MenuManager));
				}

				if (_instance == null)
				{
					Journal.LogWarning(JigsawConstants.JOURNAL_GROUP_DEFAULT, "Menu Manager is broken or missing");
				}

				return _instance;
			}
		}

		public string StartPanelName;
		public string StartPanelNameIfInEditor;
		/// <summary>
		/// Frames counted down in Update before the start panel is shown.
		/// </summary>
		private int startPanelDelay = 2;

		[Header("Configuration")]
		public GameObject DebugFolder;
		public GameObject PanelFolder;
		public GameObject OverlaysFolder;
		public GameObject OverlayDimmer;

		[Header("Live Data")]
		public string PreviousMenu;
		public string CurrentMenu;

		public PanelController CurrentMenuObject;
		public string CurrentOverlay;

		private Dictionary<string, PanelController> menuPanels;
		private Stack<string> PanelHistory;

		private List<GameObject> MenuOverlays;
		private Stack<string> OverlayHistory;

		void Start()
		{
		}

		void OnEnable()
		{
			// The histories and lookups are rebuilt on every enable, so any state from a previous
			// enable is dropped.
			PanelHistory = new Stack<string>();
			OverlayHistory = new Stack<string>();
			menuPanels = new Dictionary<string, PanelController>();
			MenuOverlays = new List<GameObject>();

			if (OverlaysFolder != null)
			{
				// The overlays already placed under the folder are registered, so name lookups
				// find them without loading them.
				foreach (Transform overlay in OverlaysFolder.transform)
				{
					MenuOverlays.Add(overlay.gameObject);
				}
			}
			else
			{
				Journal.LogError(this, "Your Overlay Folder is not hooked up in Menu Manager");
			}
		}

		void Update()
		{
			if(startPanelDelay > 0)
			{
				startPanelDelay--;

				if(startPanelDelay == 0)
				{
					// With a delay of 2, the first Update leaves 1 and the second shows the start
					// panel. The delay then stays at 0, so this happens once.
					GoToPanel(StartPanelName, false);
				}
			}

			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (OnBackButtonPressed != null)
				{
					OnBackButtonPressed();
				}
			}
		}

		void OnDestroy()
		{
			// Remove all handlers from the event
			if (OnBackButtonPressed != null)
			{
				foreach (OnEscapeKeyDownHandler handle in OnBackButtonPressed.GetInvocationList())
				{
					OnBackButtonPressed -= handle;
				}
			}

			// Every panel and overlay this manager registered is destroyed along with it.
			foreach (var menuPanel in menuPanels.Values)
			{
				Destroy(menuPanel.gameObject);
			}
			menuPanels.Clear();

			foreach (var menuOverlay in MenuOverlays)
			{
				Destroy(menuOverlay);
			}
			MenuOverlays.Clear();
		}

		private void ShowNavHistory()
		{

		}

		/// <summary>
		/// Pops until only countToKeep entries remain. The default of 1 keeps just the bottom
		/// panel.
		/// </summary>
		public void HideAllPanels(int countToKeep = 1)
		{
			while(PanelHistory.Count > countToKeep)
			{
				PopPanel(countToKeep);
			}

			PreviousMenu = CurrentMenu;
		}



		public GameObject GetPanelByName(string name)
		{
			if (menuPanels.ContainsKey(name))
			{
				return menuPanels[name].gameObject;
			}
			return null;
		}

		/// <summary>
		/// Shows or prepares the panel at prefabPath and makes it the current menu. It returns
		/// false for an empty path or a failed load. Interaction is turned off first. It comes back
		/// either at once or, with a transition, in the transition's callback, which also hides the
		/// previous panel.
		/// </summary>
		private bool ShowPanel(string prefabPath, bool bShow, bool bShowWithTransition = true)
		{
			CanvasGroup cg = GetComponentInParent<CanvasGroup>();
			cg.interactable = false;

			ShowNavHistory();

			if (prefabPath == null || prefabPath == string.Empty)
			{
				cg.interactable = true;
				return false;
			}

			GameObject newPanel;

			// A path equal to the top of the history means PopPanel is re-showing the panel
			// beneath the one it removed. That instance is reused and shown at once.
			if ((PanelHistory != null) && (PanelHistory.Count > 0) && prefabPath.Equals(PanelHistory.Peek()))
			{
				Journal.LogWarning(this, "Found existing instance of panel " + prefabPath);
				newPanel = GetPanelByName(prefabPath).gameObject;
				bShowWithTransition = false;
				// show regardless without transition - this is a pop
				newPanel.gameObject.SetActive(true);
			}
			else if (prefabPath == "notyet")
			{
				newPanel = Instantiate(Resources.Load<PanelController>(prefabPath).gameObject, PanelFolder.transform);
			}
			else
			{
				// Other panels come through LazyLayoutController. They are renamed to their path
				// so the name-keyed lookups match the history entries.
				newPanel = PrideDex.LazyLayout.LazyLayoutController.Instance.LoadPrefab(prefabPath, PanelFolder.transform, bShow);
				if (newPanel != null)
				{
					newPanel.name = prefabPath;
				}
			}

			if (newPanel == null)
			{
				cg.interactable = true;
				return false;
			}

			var panel = newPanel.GetComponent<PanelController>();
			if (!menuPanels.ContainsKey(panel.name))
			{
				menuPanels.Add(panel.name, panel);
			}

			PanelController lastPanelController = CurrentMenuObject;
			CurrentMenu = newPanel.name;
			CurrentMenuObject = panel;

			PanelTransitionController transition = newPanel.GetComponent<PanelTransitionController>();
			if(transition == null || bShowWithTransition == false)
			{
				cg.interactable = true;
				newPanel.SetActive(bShow);

				if(lastPanelController != null)
				{
					lastPanelController.gameObject.SetActive(false);
				}
			}
			else
			{
				if (bShow)
				{
					newPanel.SetActive(true);
				}

				if(lastPanelController != null)
				{
					// The old panel stays visible until the transition finishes. Only then is it
					// hidden and interaction restored.
					transition.BeginTransition(bShow, () =>
					{
						cg.interactable = true;
						lastPanelController.gameObject.SetActive(false);
					});
				}
				else
				{
					transition.BeginTransition(bShow, () =>
					{
						cg.interactable = true;
					});
				}
			}

			return true;
		}

		public GameObject PushPanel(string name, bool show, bool bShowWithTransition)
		{
			if (show)
			{
				return PushPanel(name, bShowWithTransition);
			}
			else
			{
				return PushPanelSilently(name, bShowWithTransition);
			}
		}

		/// <summary>
		/// A panel already anywhere in the history is returned as it is, without being moved to the
		/// top. The name is pushed only if ShowPanel succeeds. It returns the registered instance,
		/// or null if loading failed.
		/// </summary>
		public GameObject PushPanel(string name, bool bShowWithTransition = true)
		{
			if(PanelHistory.Contains(name))
			{
				return GetPanelByName(name);
			}

			var priorPanel = CurrentMenu;
			if (ShowPanel(name, true, bShowWithTransition))
			{
				PreviousMenu = priorPanel;
				PanelHistory.Push(name);
				ShowNavHistory();
			}
			return GetPanelByName(name);
		}

		/// <summary>
		/// Same as PushPanel, but the panel is loaded without being activated.
		/// </summary>
		public GameObject PushPanelSilently(string name, bool bShowWithTransition = true)
		{
			if (PanelHistory.Contains(name))
			{
				return GetPanelByName(name);
			}

			var priorPanel = CurrentMenu;
			if (ShowPanel(name, false, bShowWithTransition))
			{
				PreviousMenu = priorPanel;
				PanelHistory.Push(name);
				ShowNavHistory();
			}
			return GetPanelByName(name);
		}

		/// <summary>
		/// Pops the panel and shows the next back.
		/// </summary>
		/// <returns><c>true</c>, if more panels exist in the panel history, <c>false</c> otherwise.</returns>
		public bool PopPanel(int countToKeep = 1)
		{
			// With history [Root, Shop] and countToKeep 1, Shop is popped and destroyed, Root is
			// shown again, and the call returns false because one entry remains.
			if (PanelHistory.Count <= countToKeep)
			{
				Journal.LogError(this, "Nothing to pop!!");
			}
			else
			{
				CanvasGroup cg = transform.parent.GetComponentInParent<CanvasGroup>();
				
				PreviousMenu = PanelHistory.Peek();
				PanelHistory.Pop();

				var lastPanelController = CurrentMenuObject;

				// The transition belongs to the panel being removed. With one, it plays out before
				// the panel is unregistered and destroyed.
				PanelTransitionController transition = CurrentMenuObject.GetComponent<PanelTransitionController>();
				if (transition != null)
				{
					transition.BeginTransition(false, () =>
					{
						menuPanels.Remove(lastPanelController.name);
						DestroyObject(lastPanelController.gameObject);
						Resources.UnloadUnusedAssets();
						if (cg != null)
						{
							cg.interactable = true;
						}

						ShowNavHistory();
					});
				}
				else
				{
					// Without a transition the popped panel goes at once.
					menuPanels.Remove(lastPanelController.name);
					DestroyObject(lastPanelController.gameObject);
				}
				// Clearing the current panel stops ShowPanel from also hiding the panel being
				// removed.
				CurrentMenuObject = null;

				// show next in stack
				if (PanelHistory.Count > 0)
				{
					// The new top is already registered, so ShowPanel takes its reuse branch and
					// shows it without a transition.
					ShowPanel(PanelHistory.Peek(), true, true);
				}

				//wipe out not interactable cuz its not ready yet. apparently the one on GetComponentInParent is still active (in the hierarchy)
				// A pop without a transition has no callback to give it back, so it stays as ShowPanel left it.
				if (cg != null && transition != null)
				{
					// ShowPanel has just made the group interactive. This turns it off again until
					// the outgoing transition's callback restores it.
					cg.interactable = false;
				}
			}


			ShowNavHistory();
			bool returnVal = true;
			if (PanelHistory.Count == countToKeep)
			{
				returnVal = false;
			}

			return returnVal;
		}

		private IEnumerator delayPopToPanel(int framesToDelay, string panelName, int countToKeep, System.Action popToPanelCompleteAction = null)
		{
			// Pre-decrement: a delay of 1 yields once, so the popping starts on the next frame.
			while(--framesToDelay >= 0)
			{
				yield return null;
			}

			// Pops until panelName is on top or only countToKeep entries remain. If panelName was
			// never found, it is then pushed.
			while (PanelHistory.Count > countToKeep && !PanelHistory.Peek().Equals(panelName))
			{
				PopPanel(countToKeep);
			}

			if(PanelHistory.Count == 0 || !PanelHistory.Peek().Equals(panelName))
			{
				PushPanel(panelName);
			}

			if (popToPanelCompleteAction != null)
			{
				popToPanelCompleteAction();
			}
		}

		public void PopToPanel(string panelName, int countToKeep = 1, System.Action popToPanelCompleteAction = null)
		{
			StartCoroutine(delayPopToPanel(1, panelName, countToKeep, popToPanelCompleteAction));
		}

		public bool IsRootPanel()
		{
			return PanelHistory.Count <= 1;
		}

		public void LogNavigationHistory()
		{
			string panelHistoryString = string.Empty;

			// Stack.ToArray lists the top first, so the log reads like "Shop <- Root <- ".
			string[] panels = PanelHistory.ToArray();
			for (int i = 0; i < panels.Length; i++)
			{
				panelHistoryString += panels[i] + " <- ";
			}

			Journal.LogInfo(this, "Panel History : " + panelHistoryString);
		}

		public void GoToPanel(string name, bool bShowWithTransition = true)
		{
			HideAllPanels();

			PushPanel(name, bShowWithTransition);
		}

		public bool IsPanelInHistory(string name)
		{
			return PanelHistory.Contains(name);
		}

		public GameObject GetPanelInHistory(string name)
		{
			if (IsPanelInHistory(name))
			{
				return GetPanelByName(name);
			}
			return null;
		}

		public void OnDimmerClicked()
		{
			PopOverlay();
		}

		public GameObject GetOverlayByName(string name)
		{
			for (int i = 0; i < MenuOverlays.Count; i++)
			{
				if (MenuOverlays[i].name == name)
				{
					return MenuOverlays[i];
				}
			}

			// An overlay that is not yet loaded is pushed (and shown) by looking it up, so this
			// lookup can create it.
			return PushOverlay(name, true);
		}

		public GameObject PushOverlay(string prefabPath, bool show = true, string prefabName = "")
		{
			// Duplicates are refused by path, so the same overlay cannot be stacked twice.
			if (OverlayHistory.Contains(prefabPath))
			{
				Journal.LogWarning(this, "Trying to push an overlay that is already in the overlay history");
				return null;
			}

			GameObject newOverlay;

			if (prefabPath == "Overlay_DEBUG_MENU" || prefabPath == "Overlay_PUZZLE_SOLVED")
			{
				newOverlay = Instantiate(Resources.Load<GameObject>(prefabPath), OverlaysFolder.transform);
			}
			else
			{
				newOverlay = PrideDex.LazyLayout.LazyLayoutController.Instance.LoadPrefab(prefabPath, OverlaysFolder.transform, show, prefabName);
			}

			// A prefab that fails to load gives null too.
			if (newOverlay == null)
			{
				return null;
			}

			// Instantiated copies get "(Clone)" appended. Stripping it keeps the stored name equal
			// to the name that lookups and the history use.
			newOverlay.name = newOverlay.name.Replace("(Clone)",string.Empty);
			if (show)
			{
				CurrentOverlay = newOverlay.name;
			}

			if(!MenuOverlays.Contains(newOverlay))
			{
				MenuOverlays.Add(newOverlay);
			}

			OverlayHistory.Push(newOverlay.name);

			Image img = OverlayDimmer.GetComponent<Image>();
			Button btn = OverlayDimmer.GetComponent<Button>();

			OverlayController oc = newOverlay.GetComponent<OverlayController>();
			// The dimmer follows the newest overlay's settings. Without an OverlayController it is
			// shown at 75% black with its button off.
			if (oc != null && oc.NoDimmer)
			{
				OverlayDimmer.SetActive(false);
			}
			else
			{
				OverlayDimmer.SetActive(true);
			}

			if (oc != null && oc.DimmerVisible == false)
			{
				// A hidden dimmer stays active, just fully transparent.
				img.color = new Color(0f, 0f, 0f, 0f);
			}
			else
			{
				img.color = new Color(0f, 0f, 0f, .75f);
			}

			if (oc != null && oc.DimmerPopOverlay)
			{
				// Only when allowed does the dimmer's button take clicks. OnDimmerClicked pops the
				// top overlay.
				btn.interactable = true;
			}
			else
			{
				btn.interactable = false;
			}

			return newOverlay;
		}

		public void PopOverlay()
		{
			if (OverlayHistory.Count > 0)
			{
				var obj = GetOverlayByName(CurrentOverlay);
				var llh = obj.GetComponent<PrideDex.LazyLayout.LazyLayoutHelper>();
				// Overlays with no LazyLayoutHelper, or with one marked as an added prefab, are
				// destroyed and unregistered. The rest are only deactivated and stay in
				// MenuOverlays for reuse.
				if (llh == null || llh.IsAddedPrefab)
				{
					OverlayHistory.Pop();
					MenuOverlays.Remove(obj);
					Destroy(obj);
					Resources.UnloadUnusedAssets();
				}
				else
				{
					var name = OverlayHistory.Pop();
					var ovr = GetOverlayByName(name);
					if (ovr != null)
					{
						ovr.SetActive(false);
					}
				}
				// The dimmer is hidden after any pop, even if other overlays remain on the stack.
				OverlayDimmer.SetActive(false);
			}

			if (OverlayHistory.Count == 0)
			{
				CurrentOverlay = string.Empty;
			}
			else
			{
				// The overlay now on top is the current one, so the next pop finds it.
				CurrentOverlay = OverlayHistory.Peek();
			}
		}
	}
}
