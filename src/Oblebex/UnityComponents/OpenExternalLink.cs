using UnityEngine;

namespace Oblebex.UnityComponents
{
	/// <summary>
	/// Opens URLToGoTo outside the app, from a button.
	/// </summary>
	public class OpenExternalLink : MonoBehaviour
	{
		public string URLToGoTo;

		public void OpenLink()
		{
			Application.OpenURL(URLToGoTo);
		}
	}
}
