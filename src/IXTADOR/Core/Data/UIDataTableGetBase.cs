using UnityEngine;

namespace IXTADOR.Core.Data
{
	/// <summary>
	/// Base of the widgets bound to one variable: refId names it, in refTable or else in gameGlobals.
	/// </summary>
	public class UIDataTableGetBase : MonoBehaviour
	{
		public string refId;
		public DataTable refTable;
	}
}
