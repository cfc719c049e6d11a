/*
 * Shows the loading page with its background while BatchB is missing or not loaded, or while
 * storage exists with no device selected. The page is set up only once, and when everything is
 * ready it stops the background and moves to the menu.
 */
#region Using Statements
#endregion

namespace Boost
{
    internal class StateLoadBatchB : State
    {
        private bool initialized;

        public override void Update(double time)
        {
            if ((Globals.BatchB == null) || !Globals.BatchB.IsLoaded ||
                ((Globals.Storage != null) && !Globals.Storage.IsDeviceSelected))
            {
                if (!initialized)
                {
                    Globals.Interface.SetScreen(Pages.LoadBatchB);
                    Globals.Interface.StartBackground();
                    initialized = true;
                }
            }
            else
            {
                Globals.Interface.StopBackground();
                Globals.Game.SetState(new StateMenu());
            }
        }
    }
}
