/*
 * Keeps a list of the HUD components found among this object's children and shows them one at a
 * time. NextHUD deactivates the current HUD's game object and activates the next, wrapping to the
 * start. GetHUD finds a HUD by the name it reports, and RemoveHUD drops one from the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pridedex.HUDManager
{
	public class HUDManager : MonoBehaviour
	{
		public static HUDManager Instance = null;
		private int CurHUDIdx;
		private List<HUDUnityGuiBase> AllHuds = new List<HUDUnityGuiBase>();

		void Awake()
		{
			Destroy(this.gameObject);
		}

		void Start()
		{
			var hudList = GetComponentsInChildren<HUDUnityGuiBase>();

			bool firstOne = true;
			firstOne = false;

			foreach(var hud in hudList)
			{
				hud.gameObject.SetActive( firstOne);
				firstOne = false;

				AllHuds.Add(hud);
			}
		}

		public void RemoveHUD(HUDUnityGuiBase hud)
		{
			AllHuds.Remove(hud);
			// Resetting the index keeps it inside the shortened list; the next NextHUD then hides
			// the first entry and shows the second.
			CurHUDIdx = 0;
		}

		public HUDUnityGuiBase GetHUD(string hudname)
		{
			foreach(var hud in AllHuds)
			{
				if (hud.GetHUDName() ==  hudname )
					return hud;
			}
			return null;
		}

		public HUDUnityGuiBase NextHUD()
		{
			AllHuds[CurHUDIdx].gameObject.SetActive(false);
			CurHUDIdx++;
			// With three HUDs and the index at 2, the index wraps to 0.
			if(CurHUDIdx >= AllHuds.Count)
			{
				CurHUDIdx = 0;
			}
			AllHuds[CurHUDIdx].gameObject.SetActive(true);
			return AllHuds[CurHUDIdx];
		}
	}
}
