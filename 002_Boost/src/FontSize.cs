/*
 * Lists four font sizes; the trailing Count member equals 4.
 */
namespace Boost
{
	enum FontSize
	{
		Font18,
		Font22,
		Font30,
		Font36,
		Count
	}
}
