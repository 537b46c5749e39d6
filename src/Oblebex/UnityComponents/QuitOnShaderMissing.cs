/*
 * Quits the application on Awake if any listed shader cannot be found or is unsupported on this
 * device.
 */
using UnityEngine;

namespace Oblebex.UnityComponents
{
	public class QuitOnShaderMissing : MonoBehaviour
	{
		public string[] RequiredShaders;

		void Awake ()
		{
			for (int i = 0; i < RequiredShaders.Length; ++i)
			{
				Shader shader = Shader.Find (RequiredShaders [i]);
				if (shader == null || !shader.isSupported)
				{
					Application.Quit ();
				}
			}
		}
	}
}
