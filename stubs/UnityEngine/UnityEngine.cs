// Stand-in for the engine's UnityEngine.dll: a few APIs marked for the updater, and the replacements they name.
using System;

namespace UnityEngine
{
	public class Camera
	{
		public static Camera main => null;

		[Obsolete("Use Camera.main (UnityUpgradable) -> main")]
		public static Camera mainCamera => main;
	}

	public class Label
	{
	}

	[Obsolete("GUIText is gone (UnityUpgradable) -> UnityEngine.Label")]
	public class GUIText
	{
	}
}
