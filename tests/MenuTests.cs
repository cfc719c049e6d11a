/*
 * Drives the real game through a GameRunner and checks its menu flow: the intro movie, the
 * press-start screen, the main menu, the options sliders, the medals browser, the instructions
 * pages and the return-to-dashboard fade-out. Each test feeds pad presses, then waits on the
 * game's state, screen or storage before it asserts. Options and accounts come from a save folder
 * that a test can prepare, and the test then reads it back after the runner is disposed. Private
 * fields such as the medals screen's account are read by reflection through GameRunner.Field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Boost.Engine;
using Boost.Engine.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Boost.Tests
{
	public class MenuTests
	{
		[Fact]
		public void IntroPlaysToItsEndThenPressStartShowsWithMenuMusic()
		{
			// Kept outside the using block so that the movie batch can still be checked after the
			// runner has shut the game down.
			BatchM batchM;
			using (var game = new GameRunner())
			{
				game.UntilState<StateBrandMovie>();
				game.Until(() => Globals.BatchM != null && Globals.BatchM.IsLoaded && Globals.BatchM.VideoPlayer.State == MediaState.Playing, 10, "the movie playing");
				// Wall-clock timing lets the test tell an intro that plays through from one that
				// is skipped at once.
				var clock = Stopwatch.StartNew();
				// the movie keeps wall-clock time, so frames are paced in real time here
				while (!(game.State is StateMenuPressStart))
				{
					// A 10 second limit turns an intro that never ends into a failure instead of a
					// hung test.
					Assert.True(clock.Elapsed.TotalSeconds < 10, "the intro did not end by itself");
					game.Frame();
					Thread.Sleep(5);
				}
				// More than 2 seconds shows that the movie ran on its own, since no pad was
				// pressed.
				Assert.True(clock.Elapsed.TotalSeconds > 2);
				game.Hears("menu1", 5);
				Assert.Same(Pages.PressStart, game.Screen);
				batchM = Globals.BatchM;
			}
			// the movie's batch is let go at shutdown, with every reference the intro took
			Assert.False(batchM.IsLoaded);
		}

		[Fact]
		public void AnyPadSkipsIntroAndPressingStartMakesItMainAndOpensStorage()
		{
			using (var game = new GameRunner())
			{
				game.UntilState<StateBrandMovie>();
				game.UntilListening(3);
				// Pad 3 is not the pad that later presses Start, so this shows that any pad can
				// skip the intro.
				game.Press(3, "A");
				game.UntilState<StateMenuPressStart>();
				// No storage exists until a pad has become the main pad.
				Assert.Null(Globals.Storage);
				game.UntilStateListens(2);
				// Pad numbers are 1-based and Controllers is 0-based, so pad 2 becomes
				// Controllers[1] below.
				game.Press(2, "Start");
				game.UntilState<StateMenu>();
				Assert.Same(Globals.Controllers[1], Globals.MainController);
				Assert.Same(Globals.Interface, Globals.Controllers[1].Target);
				Assert.Null(Globals.Controllers[0].Target);
				game.Until(() => Globals.Storage.IsLoadComplete, 10, "storage loaded");
				// the device is the stand-in's folder, and with no save file the options are the defaults
				Assert.True(Globals.Storage.IsDevicePresent);
				// With no save file, opening storage still creates the save folder inside the
				// runner's folder.
				Assert.True(Directory.Exists(Path.Combine(game.StorageFolder, "OTO Saved Game")));
				AssertOptions(1f, 1f, 1f, true);
			}
		}

		[Fact]
		public void BackReturnsToPressStartWhereAnotherPadTakesOverWithoutNewStorage()
		{
			using (var game = new GameRunner())
			{
				game.ToMainMenu(1);
				// Kept so the test can check that a second main pad reuses this same storage
				// object.
				GameStorage storage = Globals.Storage;
				game.Press(1, "B");
				game.UntilState<StateMenuPressStart>();
				game.UntilStateListens(4);
				game.Press(4, "Start");
				game.UntilState<StateMenu>();
				game.UntilScreen<ScreenMenu>();
				Assert.Same(Globals.Controllers[3], Globals.MainController);
				Assert.Same(storage, Globals.Storage);

				// the old main pad no longer drives the menus
				game.Press(1, "B");
				game.Press(1, "DPadDown");
				game.Press(1, "A");
				game.Frames(10);
				Assert.IsType<StateMenu>(game.State);
				Assert.Equal(0, Globals.Interface.GetMenuSelected());
			}
		}

		[Fact]
		public void OptionsChangeRevertAndSaveOnBackThenApplyAtNextStart()
		{
			string folder;
			using (var game = new GameRunner())
			{
				// Kept past the first runner's shutdown so the second runner can start from the
				// save written here.
				folder = game.StorageFolder;
				game.ToMainMenu(1);
				ToOptions(game);

				// The expected values imply a step of 1/60 per held frame: 30 frames move 1 to
				// 0.5, 12 move 1 to 0.8 and 15 move 1 to 0.75, while 90 frames of music would pass
				// below 0, where the slider stops.
				HoldFrames(game, "DPadLeft", 30);              // brightness 1 -> 0.5
				game.Press(1, "DPadDown");
				HoldFrames(game, "DPadLeft", 90);              // music volume stops at 0
				game.Press(1, "DPadDown");
				// Earlier cues are cleared so that the Action_Enter check only matches the sample
				// sound played for this slider.
				game.ForgetCues();
				HoldFrames(game, "DPadLeft", 12);              // sound volume 1 -> 0.8
				game.Hears("Action_Enter");                    // the sample sound once the slider stops
				game.Press(1, "DPadDown");
				game.Press(1, "DPadRight");                    // vibration off
				AssertOptions(0.5f, 0f, 0.8f, false);

				// Y puts every option back to its default while the cursor stays on the vibration
				// row, which is why the next DPadLeft turns vibration off.
				game.Press(1, "Y");
				AssertOptions(1f, 1f, 1f, true);

				game.Press(1, "DPadLeft");                     // vibration off
				game.Press(1, "DPadUp");
				HoldFrames(game, "DPadLeft", 15);              // sound volume 1 -> 0.75
				game.Press(1, "DPadUp");
				game.Press(1, "DPadUp");
				HoldFrames(game, "DPadLeft", 30);              // brightness 1 -> 0.5
				// B leaves the options screen, and this is what writes the save that is read below
				// once the runner is gone.
				game.Press(1, "B");
				game.UntilState<StateMenu>();
			}

			// The file stores each option as an attribute: enabled for vibration, value for the
			// sliders.
			XElement options = XDocument.Load(GameRunner.SaveFileIn(folder)).Root.Element("options");
			Assert.Equal("false", (string)options.Element("vibration").Attribute("enabled"));
			Assert.Equal(0.75f, (float)options.Element("soundvolume").Attribute("value"), 2);

			using (var game = new GameRunner(storageFolder: folder))
			{
				game.ToMainMenu(1);
				game.Until(() => Globals.Storage.IsLoadComplete, 10, "storage loaded");
				// Music is back at 1 because it was reverted by Y and then left alone.
				AssertOptions(0.5f, 1f, 0.75f, false);
				game.Frames(5);
				// the fade-out draws at 0.5 + brightness / 2
				Assert.Equal(0.75f, GameRunner.Field<float>(Services.RenderingService.GetBuffer<RenderFadeout>(), "brightness"), 2);
				Globals.Controllers[0].Vibrate(1f, 1f, 1f);
				// With vibration disabled, Vibrate leaves the timer at 0.
				Assert.Equal(0f, GameRunner.Field<float>(Globals.Controllers[0], "vibrationTimer"));
			}
		}

		[Fact]
		public void MedalsCycleThroughSavedAccountsAndSignedInGamers()
		{
			// The account with an empty gamertag, the unknown element and the unknown medal name
			// are all expected to be skipped when the file is read.
			string folder = GameRunner.SaveFolder(
				"<otodata><options><brightness value='1'/><musicvolume value='1'/><soundvolume value='1'/><vibration enabled='true'/></options>" +
				"<account gamertag='Alice'><medal name='SpCompletedEasy'/><medal name='NoSuchMedal'/><medal name='OPO'/></account>" +
				"<account gamertag=''><medal name='MpPerfect'/></account><unknown/>" +
				"<account gamertag='Bob'><medal name='MpWonGame'/></account></otodata>");
			using (var game = new GameRunner(storageFolder: folder))
			{
				Guide.ShowSignIn(1, false);                    // Player1 on pad 1
				game.ToMainMenu(1);
				OpenMainMenuItem(game, 2);
				game.UntilState<StateMenuMedals>();
				game.UntilScreen<ScreenMedals>();
				game.Until(() => GameRunner.Field<object>(game.State, "gamerTags") != null, 10, "the account list");

				// at first the main pad's gamer is shown, with no medals yet
				Assert.Equal(new[] { "Alice", "Bob", "Player1" }, GameRunner.Field<System.Collections.Generic.List<string>>(game.State, "gamerTags"));
				Assert.Equal("Player1", ShownAccount(game).GamerTag);
				Assert.Empty(ShownAccount(game).Medals);

				// From Player1, the last entry, RightShoulder wraps to Alice. Then two
				// LeftShoulders go Alice → Player1 → Bob.
				game.Press(1, "RightShoulder");
				Assert.Equal("Alice", ShownAccount(game).GamerTag);
				// NoSuchMedal is dropped, so only the two known medals remain.
				Assert.True(ShownAccount(game).Medals.SetEquals(new[] { MedalName.SpCompletedEasy, MedalName.OPO }));
				game.Press(1, "LeftShoulder");
				game.Press(1, "LeftShoulder");
				Assert.Equal("Bob", ShownAccount(game).GamerTag);

				State medals = game.State;
				game.Press(1, "B");
				game.UntilState<StateMenu>();
				// Leaving the medals screen must remove its state from the sign-in listeners.
				Assert.DoesNotContain(medals, GameRunner.SignInListeners());
			}
		}

		[Fact]
		public void MedalsWithNoAccountSaySoAndShouldersChangeNothing()
		{
			using (var game = new GameRunner())
			{
				game.ToMainMenu(1);
				OpenMainMenuItem(game, 2);
				game.UntilState<StateMenuMedals>();
				game.UntilScreen<ScreenMedals>();
				game.Until(() => GameRunner.Field<object>(game.State, "gamerTags") != null, 10, "the account list");
				game.Press(1, "LeftShoulder");
				game.Press(1, "RightShoulder");
				// With no saved or signed-in account, the shoulders leave the account null, and
				// the screen's flag still reports the device as present.
				object screen = GameRunner.Field<object>(game.State, "screen");
				Assert.Null(GameRunner.Field<AccountData>(screen, "account"));
				Assert.True(GameRunner.Field<bool>(screen, "accountIsDevicePresent"));   // "no signed in or saved accounts"
			}
		}

		[Fact]
		public void MedalsShouldersDoNothingWhileTheSaveIsStillLoading()
		{
			string folder = GameRunner.SaveFolder();
			string file = GameRunner.SaveFileIn(folder);
			// a named pipe: the storage thread's read waits until the test writes the save
			Process.Start(new ProcessStartInfo("mkfifo") { ArgumentList = { file } }).WaitForExit();
			using (var game = new GameRunner(storageFolder: folder))
			{
				game.ToMainMenu(1);
				OpenMainMenuItem(game, 2);
				game.UntilState<StateMenuMedals>();
				game.UntilScreen<ScreenMedals>();
				// Writing in finally releases the blocked storage read even when an assert fails,
				// so the runner can shut down.
				try
				{
					game.Press(1, "LeftShoulder");
					game.Press(1, "RightShoulder");
					Assert.False(Globals.Storage.IsLoadComplete);
				}
				finally
				{
					// sh -c gives its first extra argument as $0 (the file) and the second as $1
					// (the XML), which echo writes into the pipe.
					Process.Start(new ProcessStartInfo("sh") { ArgumentList = { "-c", "echo \"$1\" > \"$0\"", file, "<otodata><account gamertag='Alice'/><account gamertag='Bob'/></otodata>" } }).WaitForExit();
				}
				game.Until(() => GameRunner.Field<object>(game.State, "gamerTags") != null, 10, "the account list");
				Assert.Equal("Alice", ShownAccount(game).GamerTag);
			}
		}

		[Fact]
		public void InstructionsMoveAcrossSixTopicsAndBackReturns()
		{
			using (var game = new GameRunner())
			{
				game.ToMainMenu(1);
				OpenMainMenuItem(game, 1);
				game.UntilState<StatePracticeInstructions>();
				game.UntilScreen<ScreenInstructions>();
				// Six topics are numbered 0 to 5. Moving down past 5 wraps to 0, and moving up
				// from 0 wraps back to 5.
				for (int i = 1; i <= 5; i++)
				{
					game.Press(1, "DPadDown");
					Assert.Equal(i, Globals.Interface.GetMenuSelected());
				}
				game.Press(1, "DPadDown");
				Assert.Equal(0, Globals.Interface.GetMenuSelected());
				game.Press(1, "DPadUp");
				Assert.Equal(5, Globals.Interface.GetMenuSelected());
				game.Press(1, "A");                            // only "practice cube" reacts to A
				game.Press(1, "B");
				game.UntilState<StateMenu>();
			}
		}

		[Fact]
		public void ReturnToDashboardFadesOutAndWritesThePendingSave()
		{
			string folder;
			using (var game = new GameRunner())
			{
				folder = game.StorageFolder;
				game.ToMainMenu(1);
				ToOptions(game);
				game.Press(1, "DPadUp");                       // vibration
				game.Press(1, "DPadLeft");
				game.Press(1, "B");
				game.UntilState<StateMenu>();
				game.UntilScreen<ScreenMenu>();
				// After options the main menu cursor stays on item 3, so one press down reaches
				// item 4, which starts the fade-out.
				game.Press(1, "DPadDown");                     // the main menu keeps "options" highlighted
				game.Press(1, "A");
				game.UntilState<StateMenuFadeOut>();
				game.Frame();
				// Once the fade-out starts, the main pad no longer drives the interface.
				Assert.Null(Globals.Controllers[0].Target);
				game.Until(() => game.Game.IsQuitting, 10, "quit");
				Assert.Same(Pages.QuitFadeOut, game.Screen);
			}
			Assert.Contains("enabled=\"false\"", File.ReadAllText(GameRunner.SaveFileIn(folder)));
		}

		[Fact]
		public void SaveWritesTheDataAsSubmittedWhileTheMainThreadEditsOn()
		{
			using (var game = new GameRunner())
			using (var busy = new ManualResetEventSlim())
			using (var saved = new ManualResetEventSlim())
			{
				game.ToMainMenu(1);
				game.Until(() => Globals.Storage.IsLoadComplete, 10, "storage loaded");
				// The storage thread runs its queued actions in order, so a blocking action holds
				// back the save queued behind it.
				var work = GameRunner.Field<WorkQueue<Action>>(Globals.Storage, "work");
				work.Enqueue(() => busy.Wait());               // the storage thread is still writing an earlier save
				Globals.Options.Vibration = false;
				// The save is submitted while vibration is false. The main thread then sets it
				// back to true before the thread writes, and the file must still hold false.
				Globals.Storage.SubmitChangedData();
				work.Enqueue(() => saved.Set());
				Globals.Options.Vibration = true;
				busy.Set();
				Assert.True(saved.Wait(5000));
				Assert.Contains("enabled=\"false\"", File.ReadAllText(game.SaveFile));
			}
		}

		[Fact]
		public void UnreadableSaveFileGivesDefaultOptions()
		{
			// The XML is cut off, so even the brightness read before the break does not survive,
			// and every option keeps its default.
			string folder = GameRunner.SaveFolder("<otodata><options><brightness value='0.2'/><musicvolume value=");
			using (var game = new GameRunner(storageFolder: folder))
			{
				game.ToMainMenu(1);
				game.Until(() => Globals.Storage.IsLoadComplete, 10, "storage loaded");
				Assert.True(Globals.Storage.IsDevicePresent);
				AssertOptions(1f, 1f, 1f, true);
			}
		}

		[Fact]
		public void UnknownOptionInTheSaveFileIsSkipped()
		{
			// An unknown option ahead of brightness does not stop brightness from being read.
			string folder = GameRunner.SaveFolder("<otodata><options><contrast value='2'/><brightness value='0.2'/></options></otodata>");
			using (var game = new GameRunner(storageFolder: folder))
			{
				game.ToMainMenu(1);
				game.Until(() => Globals.Storage.IsLoadComplete, 10, "storage loaded");
				AssertOptions(0.2f, 1f, 1f, true);
			}
		}

		// Main menu item 3, once storage has loaded and the sliders are shown.
		static void ToOptions(GameRunner game)
		{
			OpenMainMenuItem(game, 3);
			game.UntilState<StateMenuOptions>();
			game.Until(() => Globals.Storage.IsLoadComplete, 10, "storage loaded");
			game.UntilScreen<ScreenOptions>();
		}

		/// <summary>
		/// Counts presses from the first item, so it relies on the cursor starting at the top, as
		/// it does on a freshly entered main menu.
		/// </summary>
		static void OpenMainMenuItem(GameRunner game, int item)
		{
			for (int i = 0; i < item; i++)
				game.Press(1, "DPadDown");
			game.Press(1, "A");
		}

		/// <summary>
		/// The hold covers frames minus one frame after Hold is called, and HoldFrames depends on
		/// that count for the slider amounts above.
		/// </summary>
		static void HoldFrames(GameRunner game, string buttons, int frames)
		{
			game.Hold(1, buttons);
			game.Frames(frames - 1);
			game.Release(1);
		}

		/// <summary>
		/// Sliders are compared to 2 decimal places, because repeated per-frame steps in floating
		/// point need not land exactly on the expected value.
		/// </summary>
		static void AssertOptions(float brightness, float music, float sound, bool vibration)
		{
			OptionsData o = Globals.Options;
			Assert.Equal(brightness, o.Brightness, 2);
			Assert.Equal(music, o.MusicVolume, 2);
			Assert.Equal(sound, o.SoundVolume, 2);
			Assert.Equal(vibration, o.Vibration);
		}

		static AccountData ShownAccount(GameRunner game)
		{
			// Reads the medals state's private screen and then that screen's private account,
			// which is null when nothing is shown.
			return GameRunner.Field<AccountData>(GameRunner.Field<object>(game.State, "screen"), "account");
		}
	}
}
