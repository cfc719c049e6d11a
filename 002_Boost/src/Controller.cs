using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Boost
{
    // Wrap the Xna controller to provide xbox live data and signin.
    internal class Controller
    {
        // Xna live data

        // The XNA may reassociate a signed in player's controller to another index
        // when the guide is opened and closed. This shouldn't happen in OTO, since 
        // all in your party will be signing in and out at the same time.

        private string gamertag;
        private string displayName;
        private GamerPresenceMode presenceMode;
        private int presenceValue;

        /// <summary>
        /// A null gamertag means signed out. The display name is always non-null, falling back to a
        /// controller label.
        /// </summary>
        public bool IsSignedIn { get { return(gamertag != null); } }
        public string GamerTag { get { return gamertag; } }
        public string DisplayName { get { return displayName; } }

        // Controller index

        private PlayerIndex index;
        public PlayerIndex Index { get { return index; } }

        // Controller state

        private GamePadState previous;
        private GamePadState current;

        public GamePadState State { get { return current; } }
        public bool WasPressed(Buttons button)
        {
            // True only on the frame the button goes down, because it compares against the state
            // read on the previous Update.
            return current.IsButtonDown(button) && !previous.IsButtonDown(button);
        }

        // Binding

        private IControllable target;
        public IControllable Target { get { return target; } set { target = value; } }

        // Vibration

        private float vibrationLeft; private float vibrationRight;
        private float vibrationTimer;

        // Constructor

        public Controller(PlayerIndex i)
        {
            index = i;
            gamertag = null; // must be signed in to fill this!
            displayName = GetDefaultDisplayName();
            presenceMode = GamerPresenceMode.None;
            presenceValue = -1;
        }

        // SignIn tasks

        public void UpdateGamerServices(string gt,string dn)
        {
            gamertag = gt;
            // Falls back from display name, to gamertag, to the controller label. Presence is
            // re-sent because a new sign-in does not carry the cached mode.
            displayName = dn ?? gt ?? GetDefaultDisplayName();
            XnaGamerServices.SetPresence(Index,presenceMode,presenceValue);
        }

        public void SignIn(bool force)
        {
            if (!IsSignedIn || force)
            {
                XnaGamerServices.SignIn(Index);
            }
        }

        public void SetPresence(GamerPresenceMode mode)
        {
            SetPresence(mode,-1);
        }

        public void SetPresence(GamerPresenceMode mode,int value)
        {
            // Skips the call to gamer services when nothing changed. Cached values are re-sent on
            // sign-in.
            if (presenceMode != mode || presenceValue != value)
            {
                presenceMode = mode;
                presenceValue = value;
                XnaGamerServices.SetPresence(Index,mode,value);
            }
        }

        // Update

        public void Update(double time)
        {
            // Update vibration timer
            if (vibrationTimer > 0)
            {
                vibrationTimer = Math.Max(0, vibrationTimer - (float)time);

                // There is no reason to make this go away instantly with the settings,
                // let the timer decay.
                if (!Globals.Options.Vibration) { vibrationTimer = 0; }
                if (vibrationTimer <= 0)
                {
                    vibrationLeft = 0;
                    vibrationRight = 0;
                    GamePad.SetVibration(index, 0f, 0f);
                }
            }

            // Read controller state
            previous = current;
            // The previous state is saved before reading, so WasPressed compares consecutive
            // frames.
            current = GamePad.GetState(index,GamePadDeadZone.Circular);

            // Let the game apply the input if the guide isn't in the way
            if (!XnaGamerServices.IsGuideVisible && target != null)
            {
                target.Input(this);
            }
        }

        // Vibration

        public void Vibrate(float left, float right, float time)
        {
            if (Globals.Options.Vibration)
            {
                // You can only specify one vibrate time for both motors,
                // it max's the values out so we should follow its lead.
                vibrationLeft = Math.Max(vibrationLeft, left);
                vibrationRight = Math.Max(vibrationRight, right);
                vibrationTimer = Math.Max(vibrationTimer, time);
                GamePad.SetVibration(index, vibrationLeft, vibrationRight);
            }
        }

        public void KillVibration()
        {
            // Stored strengths are reset too, so the next Vibrate starts from its own.
            vibrationLeft = 0;
            vibrationRight = 0;
            vibrationTimer = 0;
            GamePad.SetVibration(index, 0f, 0f);
        }

        public static void ResetControllers()
        {
            // Only clears input bindings; sign-in and vibration state are kept.
            foreach (Controller controller in Globals.Controllers) { controller.Target = null; }
        }

        private string GetDefaultDisplayName()
        {
            switch (index)
            {
                case PlayerIndex.One: return "Controller One";
                case PlayerIndex.Two: return "Controller Two";
                case PlayerIndex.Three: return "Controller Three";
                case PlayerIndex.Four: return "Controller Four";
            }
            // Reached only for PlayerIndex values outside One to Four.
            return "Unknown Player";
        }
    }
}
