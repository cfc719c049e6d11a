/*
 * Bit flags for interface scenery; All combines the four bits into 15.
 */
using System;

namespace Boost
{
	[Flags]
	enum InterfaceElements
	{
		None = 0,

		Hills = 1,
		Ground = 2,
		Flowers = 4,
		Clouds = 8,

		All = Hills | Ground | Flowers | Clouds
	}
}
