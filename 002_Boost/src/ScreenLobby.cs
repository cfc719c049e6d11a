/*
 * Lobby screen showing one row per controller slot plus a join prompt. The state side hands a
 * LobbyData to UpdateLobby, which copies it into lobby under lobbyLock; Render copies lobby into
 * localLobby under the same lock and then draws from that copy with the lock released.
 */
namespace Boost
{
    using Microsoft.Xna.Framework;

    internal class LobbyData
    {
        public LobbyPlayer[] Players;
        public float JoinAlpha;
        public float JoinY;

        public LobbyData()
        {
            // One slot per controller; CopyFrom walks this length, so a source needs at least as
            // many players.
            this.Players = new LobbyPlayer[Globals.Controllers.Length];
        }

        /// <summary>
        /// Copies each player slot and both join fields into this instance, keeping this instance's
        /// own array.
        /// </summary>
        public void CopyFrom(LobbyData newData)
        {
            for (var i = 0; i < this.Players.Length; ++i)
            {
                this.Players[i] = newData.Players[i];
            }
            this.JoinAlpha = newData.JoinAlpha;
            this.JoinY = newData.JoinY;
        }
    }

    internal class ScreenLobby : Screen
    {
        private object lobbyLock;
        private LobbyData lobby;
        // A copy made by the render thread to avoid as much lock contention as possible.
        private LobbyData localLobby;

        public override bool HasBackground
        {
            get { return true; }
        }

        public override InterfaceColors BackgroundColors
        {
            get { return InterfaceColors.Green; }
        }

        public override InterfaceElements BackgroundElements
        {
            get { return InterfaceElements.All; }
        }

        public ScreenLobby()
        {
            this.lobbyLock = new object();
            this.lobby = new LobbyData();
            this.localLobby = new LobbyData();
        }

        public void UpdateLobby(LobbyData newLobby)
        {
            lock (this.lobbyLock)
            {
                this.lobby.CopyFrom(newLobby);
            }
        }

        public override void Render()
        {
            var lobby = this.localLobby;

            lock (this.lobbyLock)
            {
                lobby.CopyFrom(this.lobby);
            }

            // localLobby is the same object filled just above, so these read the fresh copy.
            var anyJoinAlpha = this.localLobby.JoinAlpha;
            var anyJoinY = this.localLobby.JoinY;

            this.DrawString(FontSize.Font30, Anchor.Middle, false, Color.Black * anyJoinAlpha, 640, anyJoinY + 50, "- press start to join -");

            for (var i = 0; i < lobby.Players.Length; i += 1)
            {
                DrawPlayerLobby(lobby.Players[i]);
            }
        }

        private void DrawPlayerLobby(LobbyPlayer p)
        {
            // ReadyOrNot blends the row from white toward light sky blue and fades the sign-in,
            // ready and arrow prompts by 1 − ReadyOrNot; at 0.5 they show at half the row's alpha,
            // while back keeps the full row alpha.
            var userColor = Color.Lerp(Color.White, Color.LightSkyBlue, p.ReadyOrNot);

            DrawQuad(400, p.Y, this.batchB.WhiteBase, userColor * p.Alpha);
            // A null display name is drawn as an empty string.
            DrawString(FontSize.Font30, Anchor.Left, false, Color.Black * p.Alpha, 450, p.Y + 65, (p.DisplayName != null ? p.DisplayName : ""));

            DrawQuad(720, p.Y + 90, this.batchB.ButtonY, Color.White * p.Alpha * (1 - p.ReadyOrNot));
            var signInText = p.SignedIn ? "change account" : "sign in";
            DrawString(FontSize.Font18, Anchor.Left, false, Color.Black * p.Alpha * (1 - p.ReadyOrNot), 760, p.Y + 110, signInText);

            DrawQuad(950, p.Y + 30, this.batchB.ButtonA, Color.White * p.Alpha * (1 - p.ReadyOrNot));
            DrawString(FontSize.Font18, Anchor.Left, false, Color.Black * p.Alpha * (1 - p.ReadyOrNot), 990, p.Y + 50, "ready");

            DrawQuad(950, p.Y + 80, this.batchB.ButtonB, Color.White * p.Alpha);
            DrawString(FontSize.Font18, Anchor.Left, false, Color.Black * p.Alpha, 990, p.Y + 100, "back");

            DrawQuad(200, p.Y + 50, this.batchB.ArrowLeft, Color.White * p.Alpha * (1 - p.ReadyOrNot));
            DrawAvatar(250, p.Y + 95, p.AvatarColor, p.Alpha);
            DrawQuad(330, p.Y + 50, this.batchB.ArrowRight, Color.White * p.Alpha * (1 - p.ReadyOrNot));
        }
    }
}
