/*
 * Selects the title shown on game over, or none.
 */
namespace Boost
{
	enum GameOverTitle
	{
		None,
		Winner,
		GameOver,
		Logo
	}
}
