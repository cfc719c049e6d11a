/*
 * Drives a running game with controller 1 input past the brand movie and press-start screen into
 * the main menu, then selects a menu entry and waits for quitting.
 */
using Xunit;

namespace Boost.Tests
{
	public class StartTests
	{
		[Fact]
		public void IntroSkippedPressStartReachesMainMenuAndDashboardQuits()
		{
			using (var game = new GameRunner())
			{
				game.UntilState<StateBrandMovie>();
				game.UntilListening(1);
				game.Press(1, "Start");
				game.UntilState<StateMenuPressStart>();
				game.Hears("menu1");
				game.UntilStateListens(1);
				game.Press(1, "Start");
				game.UntilState<StateMenu>();
				Assert.Same(Globals.Controllers[0], Globals.MainController);
				game.UntilScreen<ScreenMenu>();

				// Four downward presses move from the first entry to the fifth before A selects
				// it.
				for (int i = 0; i < 4; i++)
					game.Press(1, "DPadDown");
				game.Press(1, "A");
				game.Until(() => game.Game.IsQuitting, 10, "quit");
			}
		}
	}
}
