/*
 * Fills the attached Text with Prefix and the app version, appending the Android version code when
 * one is available, e.g. version 1.2 and code 45 give "1.2.45".
 */
using UnityEngine;
using UnityEngine.UI;

namespace Oblebex.UnityComponents
{
	public class VersionNumberTextAutoFill : MonoBehaviour
	{
		public string Prefix = string.Empty;

		private void Start ()
		{
			Text text = GetComponent<Text> ();
			if (text != null)
			{
				int? androidVersionCode = BuildInformationHelper.GetAndroidVersionCode();

				if (androidVersionCode != null)
				{
					// Incremental total version: includes Android versionCode
					text.text = Prefix + Application.version + "." + androidVersionCode;
				}
				else
				{
					text.text = Prefix + Application.version;
				}
			}
		}
	}
}
