/*
 * Drives the main menu: the first Update switches to menu music and shows ScreenMenu, and
 * selecting or cancelling hands control to another state.
 */
namespace Boost
{
    internal class StateMenu : State
    {
        private ScreenMenu screen = null;

        public override void InterfaceSelect(int menuItem)
        {
            // Cases follow the order in which ScreenMenu draws its options; an index outside 0 to
            // 4 does nothing.
            switch (menuItem)
            {
                case 0: { Globals.Game.SetState(new StateLobby()); } break;
                case 1: { Globals.Game.SetState(new StatePracticeInstructions()); } break;
                case 2: { Globals.Game.SetState(new StateMenuMedals()); } break;
                case 3: { Globals.Game.SetState(new StateMenuOptions()); } break;
                case 4: { Globals.Game.SetState(new StateMenuFadeOut()); } break;
            }
        }

        public override void InterfaceCancel()
        {
            Globals.Game.SetState(new StateMenuPressStart());
        }

        public override void Update(double time)
        {
            // Setup runs once, on the first Update, because screen stays set afterwards.
            if (screen == null)
            {
                Globals.AudioService.PlayLevelMusic(null);
                Globals.AudioService.PlayMenuMusic(Globals.MenuMusic);
                Globals.Interface.StopBackground();
                screen = new ScreenMenu();
                Globals.Interface.SetScreen(screen);
            }
        }
    }
}
