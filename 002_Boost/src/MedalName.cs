/*
 * Enumerates medals: six singleplayer, six multiplayer, then one final OPO medal.
 */
namespace Boost
{
	enum MedalName
	{
		// Singleplayer
		SpCompletedEasy,
		SpCompletedNormal,
		SpCompletedHard,
		SpAllGates,
		SpNoBoosting,
		SpPerfect,

		// Multiplayer
		MpWonGame,
		MpUsedAllWeapons,
		MpAllCheckpoints,
		MpAllHealthPacks,
		MpAttackedEveryone,
		MpPerfect,

		// OPO
		OPO
	}
}
