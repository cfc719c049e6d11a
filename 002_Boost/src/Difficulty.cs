/*
 * Declares three difficulty levels, ordered easy, normal, then hard.
 */
namespace Boost
{
	enum Difficulty
	{
		Easy,
		Normal,
		Hard
	}
}
