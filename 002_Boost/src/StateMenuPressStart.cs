using Microsoft.Xna.Framework.Input;

namespace Boost
{
    class StateMenuPressStart : State, IControllable
    {
        private bool initialized;

        public override void Update(double time)
        {
            // Setup is done on the first Update rather than in a constructor, so it happens once
            // the state is active.
            if (!initialized)
            {
                // Set music
                Globals.AudioService.PlayMenuMusic(Globals.MenuMusic);

                // Set the OODT up
                Globals.Interface.SetScreen(Pages.PressStart);

                // Set the controllers up
                foreach (Controller c in Globals.Controllers)
                    c.Target = this;
                    
                // Done
                initialized = true;
            }
        }

        public bool Input(Controller controller)
        {
            // OODT defualt input mapping
            if (controller.WasPressed(Buttons.Start) || controller.WasPressed(Buttons.A))
            {
                Globals.AudioService.PlayMenuSound("Action_Enter");

                // Whoever presses first becomes the main controller.
                Globals.MainController = controller;
                Controller.ResetControllers();

                // We can go back to StateMenu with all the controllers now
                Globals.MainController.Target = Globals.Interface;

                // Now go into the loading screen
                if (Globals.Storage == null)
                    Globals.Storage = new GameStorage();
                // Storage is created only once across returns to this screen, because each
                // GameStorage starts a thread and asks the user to pick a device.
                Globals.Game.SetState(new StateLoadBatchB());
            }
            // Returning true always marks the input as handled.
            return true;
        }
    }
}
