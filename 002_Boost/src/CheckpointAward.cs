/*
 * Enumerates four checkpoint outcomes, starting from the not-yet-reached state.
 */
namespace Boost
{
	enum CheckpointAward
	{
		NotYet,
		Won,
		Survived,
		Dead
	}
}
