// Stand-in for XNA 4.0's Guide (Microsoft.Xna.Framework.GamerServices): a sign-in and store that never show a screen.
// The game is unpaid, so it is in trial mode; only a test may change that (SetTrialMode). The store can't be reached.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
	public static class Guide
	{
		private static bool trialMode = true;

		public static bool IsVisible { get { return false; } }

		public static bool IsTrialMode { get { return trialMode; } }

		// For tests only; nothing in the program calls it.
		public static void SetTrialMode(bool trial)
		{
			trialMode = trial;
		}

		// Signs a profile in on the lowest-numbered pad that has none; SignedIn is raised on the next dispatcher Update.
		public static void ShowSignIn(int paneCount, bool onlineOnly)
		{
			SignedInGamer gamer = SignedInGamer.SignInNextPad();
			if (gamer == null)
				Console.WriteLine("Sign-in: every pad already has a profile");
			else
				Console.WriteLine("Sign-in: " + gamer.Gamertag + " on pad " + ((int)gamer.PlayerIndex + 1));
		}

		public static void ShowMarketplace(PlayerIndex player)
		{
			Console.WriteLine("Marketplace: the store can't be reached; nothing bought, the game stays in trial mode");
		}
	}
}
