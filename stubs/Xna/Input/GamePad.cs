// Stand-in for XNA 4.0's GamePad (Microsoft.Xna.Framework.Input): four pads fed by lines of text.
// A line is "<pad 1-4> [<Buttons name> ...]" (case-insensitive) and sets that pad's whole state.
// Lines come from standard input (a background thread started on first use) or from QueueLine;
// FrameworkDispatcher.Update applies at most one queued line per pad per frame.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
	public static class GamePad
	{
		private static readonly object sync = new object();
		private static readonly GamePadState[] current = new GamePadState[4];
		private static readonly Queue<GamePadState>[] queued = { new Queue<GamePadState>(), new Queue<GamePadState>(), new Queue<GamePadState>(), new Queue<GamePadState>() };
		private static Thread reader;

		public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone)
		{
			StartReader();
			lock (sync)
				return current[(int)playerIndex];
		}

		// Vibration is accepted and felt by no one.
		public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
		{
			lock (sync)
				return current[(int)playerIndex].IsConnected;
		}

		// Queues one input line; a line that can't be read is ignored. Used by the standard input thread and by tests.
		public static void QueueLine(string line)
		{
			if (line == null)
				return;
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			int pad;
			if (words.Length == 0 || !int.TryParse(words[0], out pad) || pad < 1 || pad > 4)
				return;
			Buttons buttons = 0;
			for (int i = 1; i < words.Length; i++)
			{
				Buttons button;
				if (!TryParseButton(words[i], out button))
					return;
				buttons |= button;
			}
			lock (sync)
				queued[pad - 1].Enqueue(new GamePadState(buttons));
		}

		// One frame: each pad takes its next queued line, if any.
		internal static void Advance()
		{
			StartReader();
			lock (sync)
			{
				for (int i = 0; i < 4; i++)
					if (queued[i].Count > 0)
						current[i] = queued[i].Dequeue();
			}
		}

		private static bool TryParseButton(string word, out Buttons button)
		{
			foreach (Buttons value in Enum.GetValues(typeof(Buttons)))
			{
				if (string.Equals(value.ToString(), word, StringComparison.OrdinalIgnoreCase))
				{
					button = value;
					return true;
				}
			}
			button = 0;
			return false;
		}

		private static void StartReader()
		{
			lock (sync)
			{
				if (reader != null)
					return;
				reader = new Thread(ReadStandardInput);
				reader.IsBackground = true;
				reader.Name = "GamePad stdin";
				reader.Start();
			}
		}

		private static void ReadStandardInput()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
				QueueLine(line);
		}
	}
}
