/*
 * Keeps the game paused while the system guide is showing. The first Update pauses the session
 * once, and as soon as the guide is gone it unpauses and restores the state it was given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boost
{
    internal class StateGuideVisible : State
    {
        private bool initialized;
        private State stateGame;

        public StateGuideVisible(State sg)
            : base()
        {
            stateGame = sg;
        }

        public override void Update(double time)
        {
            if (!initialized)
            {
                Globals.Session.Pause(true, true);
                initialized = true;
            }

            if (!XnaGamerServices.IsGuideVisible)
            {
                Globals.Session.UnPause();
                Globals.Game.SetState(stateGame);
            }
        }
    }
}
