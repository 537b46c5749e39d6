using System;

namespace PrideDex.LazyLayout
{
	/// <summary>
	/// One saved transform of a layout, known by its GUID.
	/// </summary>
	[Serializable]
	public class RectTransObject
	{
		public string GUID;
		public string name;
	}
}
