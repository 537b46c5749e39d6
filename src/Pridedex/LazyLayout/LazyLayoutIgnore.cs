/*
 * Adds nothing to LazyLayoutHelper; one per object, also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;
namespace PrideDex.LazyLayout
{	
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class LazyLayoutIgnore : LazyLayoutHelper {
		

	}
}
