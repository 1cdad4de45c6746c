/*
 * Attribute for classes that gives a game loop mode, a default-view flag and a singleton flag;
 * each argument is optional and defaults to None or false.
 */
using System;

namespace MELLAFEN
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class UIViewAttribute : Attribute
	{
		public GameLoopGroup Mode;
		public bool IsDefault;
		public bool Singleton;

		public UIViewAttribute(GameLoopGroup mode = GameLoopGroup.None, bool isDefault = false,
			bool singleton = false)
		{
			Mode = mode;
			IsDefault = isDefault;
			Singleton = singleton;
		}
	}
}
