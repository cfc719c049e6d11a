/*
 * Declares three anchor positions: middle, left and right.
 */
namespace Boost
{
	enum Anchor
	{
		Middle,
		Left,
		Right
	}
}
