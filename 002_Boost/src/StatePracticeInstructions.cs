/*
 * State behind the instructions screen: its first Update creates and shows the screen, and every
 * Update passes the interface's selection to the screen's fade. Choosing the practice entry loads
 * the practice level, cancelling goes to StateMenu, and other entries only change the pane.
 */
namespace Boost
{
    internal class StatePracticeInstructions : State
    {
        private bool initialized;
        private ScreenInstructions screen;

        public override void Update(double time)
        {
            if (!this.initialized)
            {
                this.screen = new ScreenInstructions();
                Globals.Interface.SetScreen(this.screen);

                this.initialized = true;
            }

            this.screen.Update(time, Globals.Interface.GetScreenSelected(this.screen));
        }

        public override void InterfaceSelect(int menuItem)
        {
            if (menuItem == (int)InstructionsItems.Demo)
            {
                Globals.Game.SetState(new StateLoadLevel(LevelInfo.PracticeCube));
            }
        }

        public override void InterfaceCancel()
        {
            Globals.Game.SetState(new StateMenu());
        }
    }
}
