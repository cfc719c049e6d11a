/*
 * Selects which statistics appear on game over, or none.
 */
namespace Boost
{
	enum GameOverStatistics
	{
		None,
		WinLoss,
		Gates
	}
}
