// Stand-in for XNA 4.0's SignedInGamer and its companions (Microsoft.Xna.Framework.GamerServices): profiles signed in
// by Guide.ShowSignIn, one per pad, named from the pad number ("Player1" on pad 1). ResetForTests clears them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
	public class SignedInGamer
	{
		private static readonly List<SignedInGamer> gamers = new List<SignedInGamer>();
		private static readonly List<SignedInGamer> pendingSignIns = new List<SignedInGamer>();
		/// <summary>
		/// This is a live view of gamers, indexed only by position, while XNA also takes a
		/// PlayerIndex. Pads fill from the lowest, so position i holds pad i.
		/// </summary>
		private static readonly SignedInGamerCollection collection = new SignedInGamerCollection(gamers);

		private PlayerIndex playerIndex;
		private string gamertag;
		private GamerPresence presence = new GamerPresence();
		private GamerPrivileges privileges = new GamerPrivileges();

		private SignedInGamer(PlayerIndex playerIndex)
		{
			this.playerIndex = playerIndex;
			gamertag = "Player" + ((int)playerIndex + 1);
		}

		public static event EventHandler<SignedInEventArgs> SignedIn;

		// No one signs out here, so this is never raised.
#pragma warning disable 67
		public static event EventHandler<SignedOutEventArgs> SignedOut;
#pragma warning restore 67

		public static SignedInGamerCollection SignedInGamers { get { return collection; } }

		public PlayerIndex PlayerIndex { get { return playerIndex; } }
		public string Gamertag { get { return gamertag; } }
		public string DisplayName { get { return gamertag; } }
		public GamerPresence Presence { get { return presence; } }
		public GamerPrivileges Privileges { get { return privileges; } }

		// For tests only: signs everyone out and drops pending events, without raising SignedOut.
		public static void ResetForTests()
		{
			gamers.Clear();
			pendingSignIns.Clear();
		}

		internal static SignedInGamer SignInNextPad()
		{
			for (int pad = 0; pad < 4; pad++)
			{
				if (gamers.Exists(g => (int)g.playerIndex == pad))
					continue;
				SignedInGamer gamer = new SignedInGamer((PlayerIndex)pad);
				gamers.Add(gamer);
				pendingSignIns.Add(gamer);
				return gamer;
			}
			return null;
		}

		internal static void RaisePendingEvents()
		{
			SignedInGamer[] pending = pendingSignIns.ToArray();
			pendingSignIns.Clear();
			foreach (SignedInGamer gamer in pending)
			{
				EventHandler<SignedInEventArgs> handler = SignedIn;
				if (handler != null)
					handler(gamer, new SignedInEventArgs());
			}
		}
	}

	public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
	{
		internal SignedInGamerCollection(IList<SignedInGamer> list) : base(list)
		{
		}
	}

	public class GamerPresence
	{
		public GamerPresenceMode PresenceMode { get; set; }
		public int PresenceValue { get; set; }
	}

	public class GamerPrivileges
	{
		/// <summary>
		/// This is always true here; XNA reports the profile's own privilege.
		/// </summary>
		public bool AllowPurchaseContent { get { return true; } }
	}

	public enum GamerPresenceMode
	{
		None,
	}

	/// <summary>
	/// This is empty here; XNA's carries the Gamer, which this stub passes only as the sender.
	/// </summary>
	public class SignedInEventArgs : EventArgs
	{
	}

	public class SignedOutEventArgs : EventArgs
	{
	}
}
