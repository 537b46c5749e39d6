/*
 * Draws an immediate-mode debug panel over the game for browsing and editing the values in the
 * DataManager's data tables. OnGUI runs on every GUI event. Each time, it lays out one button per
 * table, then a row of buttons for the four value kinds. It then hands the chosen table to one of
 * the Show methods, which draws an editor for every variable of that kind. The Show methods write
 * edits straight back into the variables. The chosen table and kind are static, so they are shared
 * by every instance and persist while the component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using IXTADOR.Core.Data;

namespace IXTADOR.Core
{
	public class DebugOptions : MonoBehaviour
	{
		public GUISkin guiSkin;

		/// <summary>
		/// Chooses which Show method OnGUI calls. A value that matches no case draws nothing.
		/// </summary>
		private static string debugMode = "BOOLS"; //STRINGS //INTS

		private int dataTableIndex = 0;
		private static DataTable selectedDataTable;

		/// <summary>
		/// The scale from a 640-pixel-wide layout to the current screen width. OnGUI sets it before
		/// the Show methods read it to size their text fields.
		/// </summary>
		private float factor;

		// The float fields' text as last typed.
		private Dictionary<DataVar<float>, string> floatTexts = new Dictionary<DataVar<float>, string>();

		void Start()
		{

		}

		void OnEnable()
		{

		}

		void Update()
		{


		}

		void OnGUI()
		{
			if (guiSkin != null)
			{
				GUI.skin = guiSkin;
			}

			// With a 1280-pixel-wide screen, factor is 2, so x = 192, y = 96, each button is 160
			// wide and 48 tall.
			factor = Screen.width / 640f;

			int x = (int)(8f * 12f * factor);
			int y = (int)(8f * 6f * factor);

			int width = (int)(8f * 10f * factor);
			int height = (int)(24f * factor);

			int xPad = 4;
			int yPad = 4;

			int xCount = 6;

			int maxY = y;
			for (int i = 0; i < DataManager.Instance.dataTables.Length; i++)
			{
				DataTable dataTable = DataManager.Instance.dataTables[i];

				// The table buttons fill six columns, then wrap. Table index 7 lands in row 1,
				// column 1.
				int yVal = i / xCount;
				int xVal = i % xCount;

				int xPos = x + (width + xPad) * xVal;
				int yPos = y + (height + yPad) * yVal;

				if (GUI.Button(new Rect(xPos, yPos, width, height), dataTable.id))
				{
					selectedDataTable = dataTable;
				}
				// maxY ends as the top of the last row. With no tables it stays at y, so the mode
				// row still sits one row down.
				maxY = yPos;
			}

			y = maxY + height + yPad;

			if (GUI.Button(new Rect(x + (width + xPad) * 0, y, width, height), "BOOLS"))
			{
				debugMode = "BOOLS";
			}
			if (GUI.Button(new Rect(x + (width + xPad) * 1, y, width, height), "INTS"))
			{
				debugMode = "INTS";
			}
			if (GUI.Button(new Rect(x + (width + xPad) * 2, y, width, height), "FLOATS"))
			{
				debugMode = "FLOATS";
			}
			if (GUI.Button(new Rect(x + (width + xPad) * 3, y, width, height), "STRINGS"))
			{
				debugMode = "STRINGS";
			}

			// The editors below start near the left edge rather than under the buttons.
			x = 16;
			y += height + (yPad * 2);

			if (selectedDataTable != null)
			{
				switch (debugMode)
				{
					case "BOOLS":
						{
							ShowBools(x, y, (int)(128f * factor), height, xPad, yPad);
							break;
						}
					case "INTS":
						{
							ShowInts(x, y, (int)(140f * factor), (int)(36f * factor), xPad, yPad);
							break;
						}
					case "FLOATS":
						{
							ShowFloats(x, y, (int)(140f * factor), (int)(36f * factor), xPad, yPad);
							break;
						}
					case "STRINGS":
						{
							ShowStrings(x, y, (int)(140f * factor), (int)(36f * factor), xPad, yPad);
							break;
						}
					default:
						{
							break;
						}
				}
			}
		}

		/// <summary>
		/// Lays out one toggle per non-null bool in four columns. Skipped nulls do not advance
		/// count, so they leave no gap. The toggle result is written back on every GUI event.
		/// </summary>
		private void ShowBools(int xPos, int yPos, int width, int height, int xSpacing, int ySpacing)
		{
			int count = 0;
			int xCount = 4;

			var bools = selectedDataTable.GetBools();
			foreach (var dataVar in bools.Values)
			{
				if (dataVar == null) continue;

				int yVal = count / xCount;
				int xVal = count % xCount;

				int x = xPos + (width + xSpacing) * xVal;
				int y = yPos + (height + ySpacing) * yVal;

				dataVar.Value = GUI.Toggle(new Rect(x, y, width, height), dataVar.Value, dataVar.name);
				count++;
			}
		}
		private void ShowInts(int xPos, int yPos, int width, int height, int xSpacing, int ySpacing)
		{
			int count = 0;
			int xCount = 4;

			var ints = selectedDataTable.GetInts();
			foreach (var dataVar in ints.Values)
			{
				if (dataVar == null) continue;

				int yVal = count / xCount;
				int xVal = count % xCount;

				int x = xPos + (width + xSpacing) * xVal;
				int y = yPos + (height + ySpacing) * yVal;

				// The name fills the cell, and the text field is drawn over its lower part, offset
				// by scaled amounts.
				GUI.Label(new Rect(x, y, width, height), dataVar.name);
				// The field is rebuilt from the stored value on every event. Text that does not
				// parse is therefore replaced by the stored number on the next repaint.
				string newvalue = dataVar.Value.ToString();
				newvalue = GUI.TextField(new Rect(x, y + height - (int)(factor * 20f), width, height - (int)(factor * 16f)), newvalue);
				if (!string.IsNullOrEmpty(newvalue))
				{
					int newInt = dataVar.Value;
					// A value that does not read as a number leaves the stored one as it is.
					if (int.TryParse(newvalue, out newInt))
					{
						dataVar.Set(newInt, false);
					}
				}
				count++;
			}
		}

		private void ShowFloats(int xPos, int yPos, int width, int height, int xSpacing, int ySpacing)
		{
			int count = 0;
			int xCount = 4;

			var floats = selectedDataTable.GetFloats();
			foreach (var dataVar in floats.Values)
			{
				if (dataVar == null) continue;

				int yVal = count / xCount;
				int xVal = count % xCount;

				int x = xPos + (width + xSpacing) * xVal;
				int y = yPos + (height + ySpacing) * yVal;

				GUI.Label(new Rect(x, y, width, height), dataVar.name);
				string newvalue = dataVar.Value.ToString();
				float typed;
				// The text as typed is shown again while it reads as the stored value, so "1." is
				// not cut back to "1" before the next digit comes.
				if (floatTexts.ContainsKey(dataVar) && float.TryParse(floatTexts[dataVar], out typed) && typed == dataVar.Value)
				{
					newvalue = floatTexts[dataVar];
				}
				newvalue = GUI.TextField(new Rect(x, y + height - (int)(factor * 20f), width, height - (int)(factor * 16f)), newvalue);
				// The text is kept per variable even when it fails to parse. The check above only
				// shows it again while it still reads as the stored value.
				floatTexts[dataVar] = newvalue;
				if (!string.IsNullOrEmpty(newvalue))
				{
					float newFloat = dataVar.Value;
					if (float.TryParse(newvalue, out newFloat))
					{
						dataVar.Set(newFloat, false);
					}
				}
				count++;
			}
		}

		private void ShowStrings(int xPos, int yPos, int width, int height, int xSpacing, int ySpacing)
		{
			int count = 0;
			int xCount = 4;

			var strings = selectedDataTable.GetStrings();
			foreach (var dataVar in strings.Values)
			{
				if (dataVar == null) continue;

				int yVal = count / xCount;
				int xVal = count % xCount;

				int x = xPos + (width + xSpacing) * xVal;
				int y = yPos + (height + ySpacing) * yVal;

				GUI.Label(new Rect(x, y, width, height), dataVar.name);
				string newvalue = dataVar.Value.ToString();
				newvalue = GUI.TextField(new Rect(x, y + height - (int)(factor * 20f), width, height - (int)(factor * 16f)), newvalue);
				// Strings need no parsing, so whatever is in the field is stored on every event.
				dataVar.Value = newvalue;
				count++;
			}
		}

		/// <summary>
		/// Only logs a message; nothing is deleted here.
		/// </summary>
		public void ACTION01_Reset()
		{
			Debug.Log("ACTION01_Reset -> Delete Player Prefs");
		}
	}
}
