/*
 * Runs the pre-race countdown. StateGameStart ticks a counter once per second and passes the
 * digit, its fading alpha and the current camera to ScreenCountdown, which draws the digit at a
 * fixed world point projected onto the screen. On its first Update the state either starts a new
 * GameSession and spawns avatars or, when it has no LevelInfo, reuses the existing session, and
 * then installs the screen. Counting only advances while the interface reports that screen as
 * active. At zero it stops station keeping on each avatar and switches to StateGame.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Boost
{
    internal class ScreenCountdown : Screen
    {
        private Vector2 position;

        /// <summary>
        /// Guards the four values below, which UpdateCountdown writes and Render reads, so they are
        /// always seen together as one consistent set.
        /// </summary>
        private object countdownLock;
        private int countdown;
        private string countdownString;
        private float countdownAlpha;

        private Vector2 cameraPosition;
        private float cameraZoom;

        public ScreenCountdown(Vector2 p)
        {
            position = p;
            countdownLock = new object();
            countdownString = "";
            countdownAlpha = 0f;
        }

        public void UpdateCountdown(int cd, float a, Vector2 cp, float cz)
        {
            lock (countdownLock)
            {
                // The string is rebuilt only when the number changes, not on every frame.
                if (countdown != cd)
                {
                    countdown = cd;
                    countdownString = cd.ToString();
                }
                countdownAlpha = a;
                cameraPosition = cp;
                cameraZoom = cz;
            }
        }

        public override void Render()
        {
            string cds;
            float a;
            Vector2 cp;
            float cz;

            lock (countdownLock)
            {
                cds = countdownString;
                a = countdownAlpha;
                cp = cameraPosition;
                cz = cameraZoom;
            }

            // Projects the world point to the screen: the offset from the camera is scaled by
            // pixels per meter divided by zoom, then added to 640 horizontally and subtracted from
            // 500 vertically.
            Vector2 dist = position - cp;
            dist *= Camera.PixelsPerMeter / cz;

            DrawString(FontSize.Font30, Anchor.Middle, true, Color.White * a, 640f + dist.X, 500f - dist.Y, cds);
        }
    }

    internal class StateGameStart : State
    {
        private const int Countdown = 3;
        private const float CountdownTime = 1f;

        private LevelInfo levelInfo;
        private ScreenCountdown screen;
        private int countdown;
        private float countdownTimer;

        public StateGameStart(LevelInfo info)
        {
            levelInfo = info;
        }

        public override void Update(double time)
        {
            if (screen == null)
            {
                if (levelInfo != null)
                {
                    Globals.AudioService.PlayMenuMusic(null);
                    Globals.Session = new GameSession(levelInfo);
                    Globals.Session.SpawnAvatars();
                }
                // Starting one above the count with a zero timer makes the first active Update
                // drop to 3 and beep at once. Then 2 and 1 each follow a second later with a beep,
                // and the step to 0 is silent and ends the state.
                countdown = Countdown + 1;
                countdownTimer = 0f;
                screen = new ScreenCountdown(Globals.Session.ScreenBorder.Position);
                Globals.Interface.SetScreen(screen);
            }
            else if (Globals.Interface.IsScreenActive())
            {
                countdownTimer = Math.Max(0f, countdownTimer - (float)time);
                if (countdownTimer <= 0f)
                {
                    --countdown;
                    countdownTimer = CountdownTime;

                    if (countdown > 0)
                    {
                        Globals.AudioService.PlayMenuSound("Action_Enter");
                    }
                }

                if (countdown > 0)
                {
                    // The alpha is the fraction of the second still remaining, so each digit fades
                    // from 1 to 0.
                    screen.UpdateCountdown(countdown, countdownTimer / CountdownTime,
                        Globals.Session.ScreenBorder.Position, Globals.Session.ScreenBorder.Zoom);
                }
                else
                {
                    foreach (Avatar a in Globals.Session.Avatars)
                    {
                        if (a != null)
                        {
                            a.StopStationKeeping();
                        }
                    }
                    Globals.Game.SetState(new StateGame());
                }
            }
        }
    }
}
