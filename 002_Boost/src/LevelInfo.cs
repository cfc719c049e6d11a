using Microsoft.Xna.Framework;

namespace Boost
{
	/// <summary>
	/// Represents information about a level to load
	/// </summary>
	class LevelInfo
	{
		// the filename of the level
		public string Filename;

		// the type of the level
		public LevelType LevelType;

		// the music to play
		public string Music;

		// the difficulty color sequences
		public static readonly InterfaceColors[] SpColors = new[]
		{
			InterfaceColors.Blue,
			InterfaceColors.Green,
			InterfaceColors.Red,
			InterfaceColors.Yellow,
		};

		// the multiplayer color sequences
		public static readonly InterfaceColors[] MpColors = new[]
		{
			InterfaceColors.Blue,
			InterfaceColors.Blue,
			InterfaceColors.Green,
			InterfaceColors.Green,
			InterfaceColors.Red,
			InterfaceColors.Red,
			InterfaceColors.Yellow,
			InterfaceColors.Yellow,
		};

		// trial mode
		public static readonly InterfaceColors[] TrialColors = new[]
		{
			InterfaceColors.Blue,
			InterfaceColors.Green,
		};

		// credits
		public static readonly InterfaceColors[] CreditsColors = new[]
		{
			InterfaceColors.Blue,
			InterfaceColors.Red,
			InterfaceColors.Yellow,
			InterfaceColors.Green,
			InterfaceColors.Red,
		};

		// background sequence
		public InterfaceColors[] BgColors;

		// whether this is multiplayer
		public bool IsMultiplayer;

		// the lobby, if multiplayer
		public LobbyData Lobby;

		// the difficulty
		public Difficulty Difficulty;

		// level that is practice cube
		public readonly static LevelInfo PracticeCube = new LevelInfo("/level/practicecube.level", LevelType.PracticeCube, null, null, false, null);

		/// <summary>
		/// Initializes a new instance of the <see cref="LevelInfo"/> class.
		/// </summary>
		/// <param name="filename">The level file to load.</param>
		/// <param name="levelType">The type of the level.</param>
		/// <param name="music">The music to play.</param>
		/// <param name="bgColors">The color sequence to use for the screen background</param>
		/// <param name="isMultiplayer">if set to <c>true</c> the level is multiplayer.</param>
		/// <param name="lobby">The lobby.</param>
		public LevelInfo(string filename, LevelType levelType, string music, InterfaceColors[] bgColors, bool isMultiplayer, LobbyData lobby)
		{
			// copy parameters
			Filename = filename;
			// The arrays are stored by reference, so the shared static color sequences must not be
			// changed through BgColors.
			LevelType = levelType;
			Music = music;
			BgColors = bgColors;
			IsMultiplayer = isMultiplayer;
			Lobby = lobby;

			// default difficulty
			Difficulty = Difficulty.Normal;
		}
	}
}
