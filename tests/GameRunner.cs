// Test helper: runs the game as EntryPoint.Main joins it (rendering, loading and audio services, BoostGame,
// the XNA pumps), frame by frame with a fixed time step, with pad lines queued as standard input would.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Boost;
using Boost.Engine;
using Boost.Engine.Loading;
using Boost.Engine.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Boost.Tests
{
	sealed class GameRunner : IDisposable
	{
		public const double FrameTime = 1.0 / 60.0;
		static readonly CueLog cues = new CueLog();

		public readonly string StorageFolder;
		RenderingService renderer;
		LoadingService loader;
		AudioService audio;
		public BoostGame Game;

		public GameRunner(bool trialMode = true, string storageFolder = null)
		{
			GraphicsDevice.WaitForVerticalSync = false;
			Guide.SetTrialMode(trialMode);
			SignedInGamer.ResetForTests();
			StorageFolder = storageFolder ?? SaveFolder();
			Environment.SetEnvironmentVariable("BOOST_STORAGE", StorageFolder);
			lock (cues) { if (Console.Out != cues) Console.SetOut(cues); cues.Clear(); }

			// nothing of an earlier game is left behind
			Globals.BatchM = null; Globals.BatchA = null; Globals.BatchB = null; Globals.BatchC = null; Globals.BatchD = null;
			Globals.Level = null; Globals.Session = null; Globals.Storage = null; Globals.MainController = null;
			for (int pad = 1; pad <= 4; pad++) GamePad.QueueLine(pad + "");
			FrameworkDispatcher.Update();

			renderer = Services.RenderingService = new RenderingService();
			loader = Services.LoadingService = new LoadingService();
			audio = Globals.AudioService = new AudioService();
			Game = Globals.Game = new BoostGame();
			XnaFramework.Initialize();
			XnaGamerServices.Initialize();
		}

		/// <summary>One pass of EntryPoint.Main's loop.</summary>
		public void Frame()
		{
			XnaFramework.Update();
			XnaGamerServices.Update();
			if (Globals.Storage != null)
				Globals.Storage.Update();
			Game.Update(FrameTime);
			audio.AudioFrame();
			renderer.BeginFrame(Color.Black);
			Game.Render(FrameTime);
			renderer.EndFrame();
		}

		public void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Frame();
		}

		public void Seconds(double seconds)
		{
			Frames((int)Math.Ceiling(seconds / FrameTime));
		}

		/// <summary>Runs frames until the condition holds; fails after the given game time.</summary>
		public void Until(Func<bool> condition, double seconds = 30, string what = null)
		{
			int frames = (int)(seconds / FrameTime);
			for (int i = 0; i < frames; i++)
			{
				if (condition())
					return;
				Frame();
				if ((i & 15) == 0)
					Thread.Sleep(1);
			}
			throw new TimeoutException("not reached: " + (what ?? "condition") + "; state is " + State?.GetType().Name);
		}

		public void UntilState<T>(double seconds = 30) where T : State
		{
			Until(() => State is T, seconds, typeof(T).Name);
		}

		public State State
		{
			get { return (State)typeof(BoostGame).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game); }
		}

		/// <summary>Presses the buttons on the pad for a frame and releases them, as two standard input lines would.</summary>
		public void Press(int pad, string buttons)
		{
			GamePad.QueueLine(pad + " " + buttons);
			GamePad.QueueLine(pad + "");
			Frames(2);
		}

		/// <summary>Holds the buttons down until Release.</summary>
		public void Hold(int pad, string buttons)
		{
			GamePad.QueueLine(pad + " " + buttons);
			Frame();
		}

		public void Release(int pad)
		{
			Hold(pad, "");
		}

		/// <summary>Waits until something takes the pad's input.</summary>
		public void UntilListening(int pad)
		{
			Until(() => Globals.Controllers[pad - 1].Target != null, 10, "a target for pad " + pad);
		}

		/// <summary>Waits until the state that is now running takes the pad's input.</summary>
		public void UntilStateListens(int pad)
		{
			Until(() => Globals.Controllers[pad - 1].Target == (object)State, 10, "the state listening to pad " + pad);
		}

		/// <summary>Waits until the interface shows its screen and takes input.</summary>
		public void UntilMenu()
		{
			Until(() => Globals.Interface.IsScreenActive(), 10, "an active screen");
		}

		/// <summary>The screen the interface shows.</summary>
		public Screen Screen
		{
			get { return (Screen)typeof(Interface).GetField("currentScreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Globals.Interface); }
		}

		/// <summary>Waits until the interface shows a screen of that type and takes input.</summary>
		public void UntilScreen<T>(double seconds = 10) where T : Screen
		{
			Until(() => Screen is T && Globals.Interface.IsScreenActive(), seconds, typeof(T).Name);
		}

		static int marker;

		/// <summary>Whether the cue has played. Cues play on the audio thread, so this first waits
		/// (in real time, without frames) until everything queued before it has played.</summary>
		public bool Heard(string cue)
		{
			string mark = "(marker " + ++marker + ")";
			Globals.AudioService.PlayMenuSound(mark);
			for (int i = 0; i < 500 && !cues.Contains(mark); i++)
				Thread.Sleep(10);
			return cues.Contains(cue);
		}

		/// <summary>Runs frames until the cue has played.</summary>
		public void Hears(string cue, double seconds = 1)
		{
			Until(() => cues.Contains(cue), seconds, cue);
		}

		/// <summary>A private field of the game's, read as the screen would.</summary>
		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>What listens for sign-in changes now.</summary>
		public static object[] SignInListeners()
		{
			var handler = (Delegate)typeof(XnaGamerServices).GetField("SignInChangedHandler", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			return Array.ConvertAll(handler.GetInvocationList(), d => d.Target);
		}

		/// <summary>Puts the avatar's body at a place with a velocity, as a teleport would; a despawned avatar is left alone.</summary>
		public static void Fly(Avatar a, float x, float y, float vx, float vy)
		{
			var body = Field<Box2D.XNA.Body>(a, "body");
			if (body == null)
				return;
			a.Position = new Vector2(x, y);
			body.SetLinearVelocity(new Vector2(vx, vy));
		}

		/// <summary>A new storage folder, holding otodata.xml with the text given.</summary>
		public static string SaveFolder(string xml = null)
		{
			string folder = Path.Combine(Path.GetTempPath(), "boost-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.GetDirectoryName(SaveFileIn(folder)));
			if (xml != null)
				File.WriteAllText(SaveFileIn(folder), xml);
			return folder;
		}

		/// <summary>The save file in a storage folder.</summary>
		public static string SaveFileIn(string folder)
		{
			return Path.Combine(folder, "OTO Saved Game", "otodata.xml");
		}

		/// <summary>The save file in this game's storage folder.</summary>
		public string SaveFile
		{
			get { return SaveFileIn(StorageFolder); }
		}

		public void ForgetCues()
		{
			cues.Clear();
		}

		/// <summary>From the intro through press start to the main menu, with pad 1 as the main pad.</summary>
		public void ToMainMenu(int pad = 1)
		{
			UntilState<StateBrandMovie>();
			UntilListening(pad);
			Press(pad, "Start");
			UntilState<StateMenuPressStart>();
			UntilStateListens(pad);
			Press(pad, "Start");
			UntilState<StateMenu>();
			UntilScreen<ScreenMenu>();
		}

		/// <summary>Main menu "instructions" and "practice cube"; or, given a level, that level loaded as the practice cube is.</summary>
		public void ToPracticeCube(LevelInfo level = null)
		{
			ToMainMenu();
			if (level == null)
			{
				Press(1, "DPadDown");
				Press(1, "A");
				UntilState<StatePracticeInstructions>();
				UntilMenu();
				Press(1, "A");
			}
			else
				Game.SetState(new StateLoadLevel(level));
			UntilState<StatePracticeCube>();
			Frame();
		}

		/// <summary>Main menu "play", then in the lobby pads 2.. join and everyone is ready; the level select shows.</summary>
		public void ToLevelSelect(int players, bool signIn = false)
		{
			ToMainMenu();
			Press(1, "A");
			UntilState<StateLobby>();
			UntilStateListens(1);
			if (signIn)
				Press(1, "Y");
			for (int pad = 2; pad <= players; pad++)
				Press(pad, "A");
			for (int pad = 1; pad <= players; pad++)
				Press(pad, "A");
			UntilState<StateLobbyPickLevel>();
			UntilScreen<ScreenLobbyPickLevel>();
		}

		/// <summary>The level select, the level's item and the difficulty; then the countdown and play.</summary>
		public void ToSession(int players, int item, int difficultyDowns = 0, bool signIn = false, bool play = true)
		{
			ToLevelSelect(players, signIn);
			Screen levels = Screen;
			for (int i = 0; i < item; i++)
				Press(1, "DPadDown");
			Press(1, "A");
			if (players == 1)
			{
				Until(() => Screen != levels && Globals.Interface.IsScreenActive(), 10, "difficulty");
				for (int i = 0; i < difficultyDowns; i++)
					Press(1, "DPadDown");
				Press(1, "A");
			}
			UntilState<StateGameStart>();
			Frame();
			if (play)
			{
				UntilState<StateGame>();
				Frame();
			}
		}

		public void Dispose()
		{
			using (renderer)
			using (loader)
			using (audio)
			using (Game)
			{
			}
			Services.RenderingService = null;
			Services.LoadingService = null;
		}

		// Collects what the stand-in audio writes on standard output: one line per cue started.
		sealed class CueLog : TextWriter
		{
			readonly System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
			readonly System.Text.StringBuilder line = new System.Text.StringBuilder();
			public override System.Text.Encoding Encoding { get { return System.Text.Encoding.UTF8; } }
			public override void Write(char value)
			{
				lock (lines)
				{
					if (value == '\n') { lines.Add(line.ToString().TrimEnd('\r')); line.Clear(); }
					else line.Append(value);
				}
			}
			public bool Contains(string cue) { lock (lines) return lines.Contains(cue); }
			public void Clear() { lock (lines) { lines.Clear(); line.Clear(); } }
		}
	}
}
