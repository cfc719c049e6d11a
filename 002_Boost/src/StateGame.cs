using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Boost
{
    // State that runs a game session
    internal class StateGame : State
    {
        /// <summary>
        /// The count shown is Countdown..1. The timer starts at zero, so the first tick fires
        /// straight away and decrements from Countdown + 1.
        /// </summary>
        private const int Countdown = 3;
        private const float CountdownTime = 1.0f;

        private bool initialized;
        private bool interrupted;
        private bool paused;
        private State overState;
        private ScreenCountdown screen;
        private int countdown;
        private float countdownTimer;

        public StateGame()
        {
        }

        // Initialize and update

        public override void Update(double time)
        {
            // Session start is deferred to the first update so that the screen is cleared and the
            // game started in one frame.
            if (!initialized)
            {
                Globals.Interface.SetScreen(null);
                Globals.Session.StartGame();
                initialized = true;
            }

            if (XnaGamerServices.IsGuideVisible)
            {
                // Returns, so nothing else of this update runs in the frame of the state change.
                Globals.Game.SetState(new StateGuideVisible(this));
                return;
            }

            // Returning from the pause menu, restore the countdown screen
            if (interrupted)
            {
                // A pause replaced the countdown screen. Restoring it and setting paused makes the
                // session wait until that screen becomes active again.
                Globals.Interface.SetScreen(screen);
                interrupted = false;
                paused = true;
            }

            // Wait until the screen is active before unpausing
            if (paused)
            {
                if (Globals.Interface.IsScreenActive())
                {
                    Globals.Session.UnPause();
                    paused = false;
                }
                else
                {
                    return; // skip rest of update!
                }
            }

            // Tick the match start up countdown
            if (screen != null && Globals.Interface.IsScreenActive())
            {
                // Clamped at zero so a long frame cannot carry a negative remainder into the next
                // step. At most one step is taken per frame.
                countdownTimer = Math.Max(0, countdownTimer - (float)time);
                if (countdownTimer <= 0)
                {
                    countdown--;
                    countdownTimer = CountdownTime;
                    if (countdown > 0)
                    {
                        Globals.AudioService.PlayMenuSound("Action_Enter");
                    }
                }
                if (countdown > 0)
                {
                    // The second argument is the fraction of the current step remaining, 1 to 0.
                    // For example, 0.25 s left of 1.0 gives 0.25.
                    screen.UpdateCountdown(countdown,countdownTimer / CountdownTime,Globals.Session.ScreenBorder.Position,Globals.Session.ScreenBorder.Zoom);
                }
                else
                {
                    // Clearing screen stops the countdown from ticking again; the session runs
                    // with no overlay screen.
                    screen = null;
                    Globals.Interface.SetScreen(null);
                }
            }

            // Final state after game over
            if (overState != null && Globals.Interface.IsFinishedMedals())
            {
                Globals.Game.SetState(overState);
            }
        }

        // Various engine callbacks

        public override void SessionCountdown()
        {
            // The extra step makes the first tick, which happens at once because the timer is
            // zero, land on Countdown and play its sound. Without it the first number would appear
            // silently.
            countdown = Countdown + 1; // no usefull sound effects without this
            countdownTimer = 0;
            screen = new ScreenCountdown(Globals.Session.ScreenBorder.Position);
            Globals.Interface.SetScreen(screen);
        }

        public override void SessionPause(Controller controller)
        {
            // A pause after game over is ignored so that queued medals can finish before overState
            // takes over.
            if (overState == null)  // Cant interrupt game over, queued medals must finish
            {
                interrupted = true;
                Globals.Game.SetState(new StateGamePaused(this,controller));
            }
        }

        public override void SessionOver()
        {
            // Only the first game-over notice counts. Repeated calls leave the existing
            // StateGameOver in place.
            if (overState == null)
            {
                overState = new StateGameOver();
                // Make things popup a little faster, we need to render
                // score menu sooner now.
                Globals.Interface.HurryMedals();
            }
        }
    }
}
