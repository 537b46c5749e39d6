/*
 * Holds saved rect transform entries. Before saving, it drops any entry whose GUID is null or
 * empty, walking backwards so removals skip nothing, then sorts the rest by GUID.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
namespace PrideDex.LazyLayout
{	
	public class SavedTransformsContainer
	{
		public List<RectTransObject> savedTransformsInScene = new List<RectTransObject>();

		//PRAGMA MARK - Public
		public void PrepareForSave()
		{
			// Search for elements with no GUID and delete, as they are invalid.
			for (int i = savedTransformsInScene.Count - 1; i >= 0; i --) {
				RectTransObject rectTransObject = savedTransformsInScene [i];
				if (string.IsNullOrEmpty (rectTransObject.GUID)) {
					savedTransformsInScene.RemoveAt(i);
					Debug.LogWarning("Found invalid GUID, remove element: " + rectTransObject.name);
				}
			}

			// Runs after the filter, so CompareTo is never called on a null GUID.
			savedTransformsInScene.Sort(delegate(RectTransObject rto1, RectTransObject rto2) {
				return rto1.GUID.CompareTo(rto2.GUID);       
			});
		}
	}
}
