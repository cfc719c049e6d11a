/*
 * Mutable per-player lobby state; as a struct, copies do not share changes.
 */
namespace Boost
{
	struct LobbyPlayer
	{
		public AvatarColor AvatarColor;
		public bool HasOPO;
		public bool SignedIn;
		public bool Present;
		public bool Ready;
		public Avatar Avatar;
		public string DisplayName;
		public float Alpha;
		public float ReadyOrNot;
		public float Y;
	}
}
