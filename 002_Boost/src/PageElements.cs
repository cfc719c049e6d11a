/*
 * Bit flags for page elements, using four single bits and None.
 */
using System;

namespace Boost
{
	[Flags]
	enum PageElements
	{
		None = 0,

		Background = 1,
		WhiteBg = 2,
		Logo = 4,
		Controller = 8
	}
}
