/*
 * Runs the game-over credits as a timed sequence of phases: the backdrop fades in, the logo fades
 * in and out, then the text fades in and out, and play returns to the lobby. Each Update subtracts
 * the elapsed time from one countdown and moves the current alpha toward its target. When the
 * countdown runs out, it switches phase and resets the countdown. The three alphas are then passed
 * to the screen. Select and cancel can only cut short the two hold phases.
 */
using Boost.Engine.Lifetime;
using Microsoft.Xna.Framework.Input;

namespace Boost
{
    internal class StateGameOverCredits : State
    {
        /// <summary>
        /// Phase lengths in seconds: backdrop fade 2, logo fade-in 1 (twice FadeSeconds), logo hold
        /// 5, the other fades 0.5 each, and text hold 10.
        /// </summary>
        const float BgSeconds = 2f;
        const float LogoSeconds = 5f;
        const float TextSeconds = 10f;
        const float FadeSeconds = 0.5f;
        private ScreenGameOverCredits screen;
        private LobbyData lobby;
        private float bg;
        private float logo;
        private float text;
        private Phase phase;
        private float countdown;

        public override void Update(double time)
        {
            // Set up on the first Update. The lobby is read now, before the session is disposed at
            // the end of the backdrop fade, so that Leave can still return to it.
            if (screen == null)
            {
                lobby = Globals.Session.LevelInfo.Lobby;
                screen = new ScreenGameOverCredits();
                Globals.Interface.SetScreen(screen);
                phase = Phase.FadeInBg;
                countdown = BgSeconds;
            }

            // Each phase change assigns a fresh countdown instead of adding to it, so any time
            // that overshot zero in that frame is dropped.
            countdown -= (float)time;

            switch(phase)
            {
                case Phase.FadeInBg:
                    {
                        // Fade in bg
                        bg = System.Math.Min(1f, bg + ((float)time / BgSeconds));
                        // After the 2-second backdrop fade, the session and level are released
                        // while the credits keep drawing.
                        if (countdown <= 0f)
                        {
                            SafeDispose.Dispose(ref Globals.Session);
                            SafeRelease.Release(ref Globals.Level);
                            phase = Phase.FadeInLogo;
                            countdown = FadeSeconds * 2f;
                        }
                    } break;

                case Phase.FadeInLogo:
                    {
                        // Fade in logo
                        logo = System.Math.Min(1f, logo + ((float)time / (FadeSeconds * 2f)));
                        if (countdown <= 0f)
                        {
                            phase = Phase.Logo;
                            countdown = LogoSeconds;
                        }
                    } break;

                case Phase.Logo:
                    {
                        if (countdown <= 0f)
                        {
                            phase = Phase.FadeOutLogo;
                            countdown = FadeSeconds;
                        }
                    } break;

                case Phase.FadeOutLogo:
                    {
                        // For example, at 60 updates a second each step removes about 0.033 from
                        // the logo alpha, which reaches 0 after about 30 updates.
                        logo = System.Math.Max(0f, logo - ((float)time / FadeSeconds));
                        if (countdown <= 0f)
                        {
                            phase = Phase.FadeInText;
                            countdown = FadeSeconds;
                        }
                    } break;

                case Phase.FadeInText:
                    {
                        text = System.Math.Min(1f, text + ((float)time / FadeSeconds));
                        if (countdown <= 0f)
                        {
                            phase = Phase.Text;
                            countdown = TextSeconds;
                        }
                    } break;

                case Phase.Text:
                    {
                        if (countdown < 0f)
                        {
                            phase = Phase.FadeOutText;
                            countdown = FadeSeconds;
                        }
                    } break;

                case Phase.FadeOutText:
                    {
                        text = System.Math.Max(0f, text - ((float)time / FadeSeconds));
                        if (countdown <= 0f)
                        {
                            Leave();
                        }
                    } break;
            }

            // Called on every update, including the one that calls Leave.
            screen.Update(bg, logo, text);
        }

        public override void InterfaceSelect(int menuItem)
        { Next(); }

        public override void InterfaceCancel()
        { Next(); }

        /// <summary>
        /// Only the Logo and Text hold phases respond. During any fade the input is ignored, and a
        /// skip starts the same 0.5-second fade-out the timer would.
        /// </summary>
        private void Next()
        {
            switch (phase)
            {
                case Phase.Logo:
                    {
                        phase = Phase.FadeOutLogo;
                        countdown = FadeSeconds;
                    } break;

                case Phase.Text:
                    {
                        phase = Phase.FadeOutText;
                        countdown = FadeSeconds;
                    } break;
            }
        }

        /// <summary>
        /// Passes null to PlayLevelMusic, then hands control to a new lobby state built from the
        /// lobby saved on the first Update.
        /// </summary>
        private void Leave()
        {
            Globals.AudioService.PlayLevelMusic(null);
            Globals.Game.SetState(new StateLobby(lobby));
        }

        private enum Phase
        {
            FadeInBg,
            FadeInLogo,
            Logo,
            FadeOutLogo,
            FadeInText,
            Text,
            FadeOutText
        }
    }
}
