/*
 * Saved list of loaded grenade ids, which starts empty for each launcher.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
	public class LauncherComponent : PickupItemComponent
	{	
		[Save]
		public List<string> LoadedGrenadesIds = new();
	}
}
