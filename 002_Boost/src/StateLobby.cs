/*
 * Runs the lobby where each controller joins, readies up and picks an avatar colour before level
 * selection. Update creates the screen and waits for BatchC to load. A one-time setup then sends
 * every controller's input to this state and subscribes to sign-in changes. After that, each frame
 * eases the rows toward their layout and passes the data to ScreenLobby. Once all present players
 * are ready, clashing colours are resolved and the state moves on, after a pause if any colour
 * changed.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Boost
{
    internal class StateLobby : State, IControllable
    {
        private const float Margin = -10f;
        private const float AlphaSpeed = 4f;
        private const float ROrNSpeed = 2f;
        private const float YSpeed = 180f;
        /// <summary>
        /// Seconds to wait after colours were reassigned, before moving to level selection.
        /// </summary>
        private const float LeaveCountdown = 2.5f;

        private Camera camera;
        private ScreenLobby screen;
        private LobbyData lobby;
        private bool initialized;
        private float[] idealY;
        /// <summary>
        /// Target position and opacity of the extra join row, which is shown while some slot is
        /// still empty.
        /// </summary>
        private float idealJoinY;
        private float idealJoinAlpha;
        /// <summary>
        /// Set when completing the lobby changed a colour; Update then counts leaveCountdown down
        /// to zero before moving to level selection.
        /// </summary>
        private bool leaving;
        private float leaveCountdown;

        public StateLobby()
            : base()
        {
            camera = Camera.MakeCamera(new Vector2(0f, 0f), 1f);
            idealY = new float[Globals.Controllers.Length];
        }

        public StateLobby(LobbyData l)
            : this()
        {
            lobby = l;
        }

        /// <summary>
        /// Lobby slot i belongs to the controller whose Index is i, and every handler below relies
        /// on that mapping.
        /// </summary>
        public bool Input(Controller controller)
        {
            // Use 'A' or 'Start' to join the lobby.
            if (controller.WasPressed(Buttons.A) ||
                controller.WasPressed(Buttons.Start))
            {
                LobbyJoin((int)controller.Index, false);
                // A press that readies the last unready player completes the lobby. A press that
                // joins a new player cannot, because joining clears everyone's ready flag.
                if (IsEveryoneReady())
                {
                    LobbyComplete(controller);
                }
            }

            // Use 'B' or 'Back' to leave the lobby.
            if (controller.WasPressed(Buttons.B) ||
                controller.WasPressed(Buttons.Back))
            {
                LobbyLeave((int)controller.Index);
                // Checked after every B or Back press: the lobby cancels to the menu once no
                // player is present, or once the main controller's slot is no longer present.
                if (HasEveryoneLeft() || HasLeft((int)Globals.MainController.Index))
                {
                    LobbyCancelled(controller);
                }
            }

            // Use 'Y' to open the sign-in guide.
            if (controller.WasPressed(Buttons.Y))
            {
                LobbySignIn((int)controller.Index);
            }

            // Use the left stick or 'Left' to select avatar color.
            if (controller.WasPressed(Buttons.LeftThumbstickLeft) ||
                controller.WasPressed(Buttons.DPadLeft))
            {
                LobbyLeft((int)controller.Index);
            }

            // Use the left stick or 'Right' to select avatar color.
            if (controller.WasPressed(Buttons.LeftThumbstickRight) ||
                controller.WasPressed(Buttons.DPadRight))
            {
                LobbyRight((int)controller.Index);
            }

            return false;
        }

        public override void Update(double time)
        {
            // First frame only: create the screen and, if BatchC is not loaded yet, show the
            // background in the meantime.
            if (screen == null)
            {
                Globals.AudioService.PlayMenuMusic(Globals.MenuMusic);
                screen = new ScreenLobby();
                Globals.Interface.SetScreen(screen);

                if ((Globals.BatchC == null) || !Globals.BatchC.IsLoaded)
                {
                    Globals.Interface.StartBackground();
                }
            }

            // Setup and animation wait for BatchC; until it loads, only the screen and background
            // from the first frame are shown.
            if ((Globals.BatchC == null) || !Globals.BatchC.IsLoaded)
            {
                return;
            }

            if (!initialized)
            {
                Globals.Interface.StopBackground();

                // A fresh lobby starts with the main controller joined without a beep. A lobby
                // passed back in keeps its players and colours but loses every ready flag.
                if (lobby == null)
                {
                    lobby = new LobbyData();
                    LobbyJoin((int)Globals.MainController.Index, true);
                }
                else
                {
                    CancelReady();
                }

                // Subscribed once here and removed in ActualLobbyComplete and LobbyCancelled;
                // calling the handler directly fills in names and HasOPO straight away.
                XnaGamerServices.SignInChanged += LobbyUpdateSignIn;
                LobbyUpdateSignIn(this, EventArgs.Empty);

                foreach (Controller c in Globals.Controllers)
                {
                    c.Target = this;
                }

                CalculateIdealY();

                // Rows start invisible and already at their target Y, so they fade in place
                // instead of sliding.
                for (int i = 0; i < lobby.Players.Length; ++i)
                {
                    lobby.Players[i].Alpha = 0f;
                    lobby.Players[i].ReadyOrNot = 0f;
                    lobby.Players[i].Y = idealY[i];
                }

                lobby.JoinY = idealJoinY;
                lobby.JoinAlpha = idealJoinAlpha;

                initialized = true;
            }

            LobbyUpdate(time);

            screen.UpdateLobby(lobby);

            if (leaving)
            {
                leaveCountdown = Math.Max(0f, leaveCountdown - (float)time);
                if (leaveCountdown <= 0f)
                {
                    ActualLobbyComplete();
                }
            }
        }

        /// <summary>
        /// Refreshes every slot from its controller. HasOPO is set only when the controller is
        /// signed in, storage data exists, an account matches its gamer tag, and that account holds
        /// the OPO medal. A slot that loses HasOPO while on PracticeDummy moves to the first free
        /// colour. The shown name is the gamer tag, or else the colour name, or else the
        /// controller's own display name, always in lower case.
        /// </summary>
        private void LobbyUpdateSignIn(object sender, EventArgs e)
        {
            for (int i = 0; i < Globals.Controllers.Length; ++i)
            {
                Controller c = Globals.Controllers[i];

                lobby.Players[i].HasOPO = false;
                AccountData ad;
                if (c.IsSignedIn &&
                    (Globals.Storage.StorageData != null) &&
                    Globals.Storage.StorageData.Accounts.TryGetValue(c.GamerTag, out ad) &&
                    ad.Medals.Contains(MedalName.OPO))
                {
                    lobby.Players[i].HasOPO = true;
                }

                // Player was practice dummy but lost their privilege?
                if (!lobby.Players[i].HasOPO &&
                    (lobby.Players[i].AvatarColor == AvatarColor.PracticeDummy))
                {
                    lobby.Players[i].AvatarColor = FindFreeColor();
                }

                lobby.Players[i].SignedIn = c.IsSignedIn;
                if (c.IsSignedIn)
                {
                    lobby.Players[i].DisplayName = c.GamerTag.ToLower();
                }
                else if (lobby.Players[i].AvatarColor != null)
                {
                    lobby.Players[i].DisplayName = lobby.Players[i].AvatarColor.Name.ToLower();
                }
                else
                {
                    lobby.Players[i].DisplayName = c.DisplayName.ToLower();
                }
            }
        }

        /// <summary>
        /// Returns the first colour in AvatarColor.Colors that no slot holds, so PracticeDummy is
        /// never offered. Slots cleared by LobbyLeave hold null and block nothing.
        /// </summary>
        private AvatarColor FindFreeColor()
        {
            foreach (AvatarColor candidateColor in AvatarColor.Colors)
            {
                bool inUse = false;
                foreach (LobbyPlayer lp in lobby.Players)
                {
                    if (lp.AvatarColor == candidateColor)
                    {
                        inUse = true;
                        break;
                    }
                }

                if (!inUse)
                {
                    return candidateColor;
                }
            }

            // This should never happen.
            return AvatarColor.Colors[0];
        }

        private void CancelReady()
        {
            for (int i = 0; i < lobby.Players.Length; ++i)
            {
                lobby.Players[i].Ready = false;
            }
        }

        private void LobbyJoin(int index, bool nobeep)
        {
            // The first press joins: every ready flag is cleared so the group must confirm again,
            // and the slot takes the first unused colour. A later press on a present slot marks it
            // ready.
            if (!lobby.Players[index].Present)
            {
                CancelReady();

                lobby.Players[index].Present = true;

                lobby.Players[index].AvatarColor = FindFreeColor();

                // A slot that has fully faded out is snapped to its new row position instead of
                // sliding from where it vanished.
                if (lobby.Players[index].Alpha == 0f)
                {
                    CalculateIdealY();
                    lobby.Players[index].Y = idealY[index];
                }

                LobbyUpdateSignIn(this, EventArgs.Empty);

                if (!nobeep)
                {
                    Globals.AudioService.PlayMenuSound("Action_Enter");
                }
            }
            else if (!lobby.Players[index].Ready)
            {
                lobby.Players[index].Ready = true;

                if (!nobeep)
                {
                    Globals.AudioService.PlayMenuSound("Action_Enter");
                }
            }
        }

        private void LobbyLeave(int index)
        {
            // Leaving steps back one stage per press. A ready player becomes unready. An unready
            // player becomes absent, which also clears everyone's ready flags and frees the
            // colour.
            if (lobby.Players[index].Ready)
            {
                lobby.Players[index].Ready = false;

                Globals.AudioService.PlayMenuSound("Cancel");
            }
            else if (lobby.Players[index].Present)
            {
                CancelReady();

                lobby.Players[index].Present = false;

                lobby.Players[index].AvatarColor = null;

                Globals.AudioService.PlayMenuSound("Cancel");
            }
        }

        private void LobbySignIn(int index)
        {
            // Sign-in and colour changes are only allowed for present players who are not yet
            // ready.
            if (lobby.Players[index].Present &&
                !lobby.Players[index].Ready)
            {
                Controller c = Globals.Controllers[index];
                c.SignIn(true);
            }
        }

        /// <summary>
        /// Steps the colour one place left through AvatarColor.Colors, using the colour's Index as
        /// its position, and wraps from the first colour to the last. With HasOPO, PracticeDummy
        /// sits between them: the first colour goes to PracticeDummy, and PracticeDummy goes to the
        /// last colour.
        /// </summary>
        private void LobbyLeft(int index)
        {
            if (lobby.Players[index].Present &&
                !lobby.Players[index].Ready)
            {
                if (lobby.Players[index].AvatarColor == AvatarColor.PracticeDummy)
                {
                    lobby.Players[index].AvatarColor = AvatarColor.Colors[AvatarColor.Colors.Length - 1];
                }
                else
                {
                    int i = lobby.Players[index].AvatarColor.Index;
                    if ((i == 0) && lobby.Players[index].HasOPO)
                    {
                        lobby.Players[index].AvatarColor = AvatarColor.PracticeDummy;
                    }
                    else
                    {
                        --i;
                        if (i < 0)
                        {
                            i = AvatarColor.Colors.Length - 1;
                        }

                        lobby.Players[index].AvatarColor = AvatarColor.Colors[i];
                    }
                }

                // Refreshed because a signed-out player's shown name is the colour name.
                LobbyUpdateSignIn(this, EventArgs.Empty);

                Globals.AudioService.PlayMenuSound("Select");
            }
        }

        /// <summary>
        /// Mirror of LobbyLeft. With HasOPO the last colour goes to PracticeDummy and PracticeDummy
        /// goes to the first; otherwise the step wraps from last to first. A colour held by another
        /// slot can still be picked here; clashes are settled by EnsureUniqueColours.
        /// </summary>
        private void LobbyRight(int index)
        {
            if (lobby.Players[index].Present &&
                !lobby.Players[index].Ready)
            {
                if (lobby.Players[index].AvatarColor == AvatarColor.PracticeDummy)
                {
                    lobby.Players[index].AvatarColor = AvatarColor.Colors[0];
                }
                else
                {
                    int i = lobby.Players[index].AvatarColor.Index;
                    if ((i == AvatarColor.Colors.Length - 1) && lobby.Players[index].HasOPO)
                    {
                        lobby.Players[index].AvatarColor = AvatarColor.PracticeDummy;
                    }
                    else
                    {
                        ++i;
                        if (i >= AvatarColor.Colors.Length)
                        {
                            i = 0;
                        }

                        lobby.Players[index].AvatarColor = AvatarColor.Colors[i];
                    }
                }

                LobbyUpdateSignIn(this, EventArgs.Empty);

                Globals.AudioService.PlayMenuSound("Select");
            }
        }

        /// <summary>
        /// Stacks the rows from the top. Each present slot adds the row height plus Margin, which
        /// is negative, so rows overlap by 10 units. An absent slot gets the running height without
        /// adding to it. If any slot is empty, a join row is placed after the stack; otherwise the
        /// join row fades out at the last slot's position. The whole stack is then centred
        /// vertically.
        /// </summary>
        private void CalculateIdealY()
        {
            float height = 0f;
            bool joinSpace = false;
            for (int i = 0; i < lobby.Players.Length; ++i)
            {
                idealY[i] = height;
                idealJoinY = height;
                if (lobby.Players[i].Present)
                {
                    height += Globals.BatchB.WhiteBase.Height + Margin;
                }
                else
                {
                    joinSpace = true;
                }
            }

            if (joinSpace)
            {
                idealJoinAlpha = 1f;
                idealJoinY = height;
                height += Globals.BatchB.WhiteBase.Height + Margin;
            }
            else
            {
                idealJoinAlpha = 0f;
            }

            // Example: with row height h, two present slots and one join row give a height of 3(h
            // - 10), so every target shifts by (TargetHeight - 3(h - 10)) / 2.
            float offset = (GlobalConstants.TargetHeight - height) * 0.5f;
            for (int i = 0; i < lobby.Players.Length; ++i)
            {
                idealY[i] += offset;
            }

            idealJoinY += offset;
        }

        /// <summary>
        /// Moves each animated value toward its target by at most its speed times the frame time,
        /// so nothing jumps. Y moves up to 180 units a second (3 per frame at 1/60 s), alpha fades
        /// fully in 0.25 s, and the ready blend takes 0.5 s.
        /// </summary>
        private void LobbyUpdate(double time)
        {
            CalculateIdealY();

            float u;

            for (int i = 0; i < lobby.Players.Length; ++i)
            {
                u = idealY[i] - lobby.Players[i].Y;
                u = MathHelper.Clamp(u, -(float)time * YSpeed, (float)time * YSpeed);
                lobby.Players[i].Y += u;

                float ia = lobby.Players[i].Present ? 1f : 0f;
                u = ia - lobby.Players[i].Alpha;
                u = MathHelper.Clamp(u, -(float)time * AlphaSpeed, (float)time * AlphaSpeed);
                lobby.Players[i].Alpha += u;

                float ir = lobby.Players[i].Ready ? 1f : 0f;
                u = ir - lobby.Players[i].ReadyOrNot;
                u = MathHelper.Clamp(u, -(float)time * ROrNSpeed, (float)time * ROrNSpeed);
                lobby.Players[i].ReadyOrNot += u;
            }

            u = idealJoinY - lobby.JoinY;
            u = MathHelper.Clamp(u, -(float)time * YSpeed, (float)time * YSpeed);
            lobby.JoinY += u;

            u = idealJoinAlpha - lobby.JoinAlpha;
            u = MathHelper.Clamp(u, -(float)time * AlphaSpeed, (float)time * AlphaSpeed);
            lobby.JoinAlpha += u;
        }

        private bool IsEveryoneReady()
        {
            for (int i = 0; i < lobby.Players.Length; ++i)
            {
                if (lobby.Players[i].Present && !lobby.Players[i].Ready)
                {
                    return false;
                }
            }
            return true;
        }

        private bool HasEveryoneLeft()
        {
            for (int i = 0; i < lobby.Players.Length; ++i)
            {
                if (lobby.Players[i].Present)
                {
                    return false;
                }
            }
            return true;
        }

        private bool HasLeft(int index)
        {
            return !lobby.Players[index].Present;
        }

        /// <summary>
        /// Detaches this state from every controller and gives only the main controller back to the
        /// interface.
        /// </summary>
        private void ResetControllers(Controller controller)
        {
            foreach (Controller c in Globals.Controllers)
            {
                c.Target = null;
            }

            Globals.MainController.Target = Globals.Interface;
        }

        /// <summary>
        /// When colours had to change, players get LeaveCountdown seconds to see the result before
        /// level selection; otherwise the lobby moves on at once.
        /// </summary>
        private void LobbyComplete(Controller controller)
        {
            ResetControllers(controller);
            if (EnsureUniqueColours())
            {
                leaving = true;
                leaveCountdown = LeaveCountdown;
            }
            else
            {
                ActualLobbyComplete();
            }
        }

        /// <summary>
        /// Unsubscribes the sign-in handler, matching the subscription made in the one-time setup,
        /// then hands the lobby to level selection.
        /// </summary>
        private void ActualLobbyComplete()
        {
            XnaGamerServices.SignInChanged -= LobbyUpdateSignIn;
            Globals.Game.SetState(new StateLobbyPickLevel(lobby));
        }

        private void LobbyCancelled(Controller controller)
        {
            ResetControllers(controller);

            XnaGamerServices.SignInChanged -= LobbyUpdateSignIn;
            Globals.Game.SetState(new StateMenu());
        }

        /// <summary>
        /// Groups slots by colour, with an extra last bucket for PracticeDummy. For every colour
        /// held by more than one slot, a random slot keeps it and each other slot gets the first
        /// free colour, with a burst of that colour's death particles at its row. FindFreeColor
        /// sees each earlier reassignment. Returns whether anything changed.
        /// </summary>
        private bool EnsureUniqueColours()
        {
            var collisions = new List<int>[AvatarColor.Colors.Length + 1];
            // + 1 here for PracticeDummy
            for (int i = 0; i < AvatarColor.Colors.Length + 1; ++i)
            {
                collisions[i] = new List<int>();

                AvatarColor candidateColor = (i < AvatarColor.Colors.Length) ? AvatarColor.Colors[i] : AvatarColor.PracticeDummy;

                for (int j = 0; j < lobby.Players.Length; ++j)
                {
                    if (lobby.Players[j].AvatarColor == candidateColor)
                    {
                        collisions[i].Add(j);
                    }
                }
            }

            bool morphed = false;
            for (int i = 0; i < AvatarColor.Colors.Length + 1; ++i)
            {
                var cl = collisions[i];
                if (cl.Count > 1)
                {
                    morphed = true;
                    int winner = Globals.Random.Next(cl.Count);
                    for (int j = 0; j < cl.Count; ++j)
                    {
                        if (j != winner)
                        {
                            int k = cl[j];
                            AvatarColor nac = FindFreeColor();
                            lobby.Players[k].AvatarColor = nac;
                            // The particle x sits at 278 parts of TargetWidth across the clip
                            // rectangle, and y is measured up from its bottom by the row's Y plus
                            // 68, scaled from TargetHeight.
                            RenderParticleTrigger.Render(camera, nac.ParticleDeath, new Vector2(camera.ClipRectangle.Left + camera.ClipRectangle.Width * 278f / GlobalConstants.TargetWidth, camera.ClipRectangle.Bottom - camera.ClipRectangle.Height * (lobby.Players[k].Y + 68f) / GlobalConstants.TargetHeight));
                            RenderParticleTrigger.Render(camera, nac.ParticleDeath, new Vector2(0f, 0f));
                        }
                    }
                }
            }

            // Names are refreshed because a signed-out player's shown name is their new colour.
            if (morphed)
            {
                LobbyUpdateSignIn(this, EventArgs.Empty);
                Globals.AudioService.PlayMenuSound("Action_Enter");
            }

            return morphed;
        }
    }
}
