/*
 * Runs the medals menu. The first Update shows a ScreenMedals and keeps the background animation
 * running while storage loads. Once loading completes, Update subscribes to sign-in changes and
 * builds the gamer-tag list, a single time. The list merges the accounts saved on the device with
 * the tags of signed-in controllers, and index picks the account shown, starting at the main
 * controller's tag. InterfaceInput cycles accounts with the shoulder buttons and moves the medal
 * selection over two rows of six. InterfaceCancel unsubscribes before returning to the main menu
 * state.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Boost
{
    /// <summary>
    /// The menu state.
    /// </summary>
    class StateMenuMedals : State
    {
        #region Fields
        /// <summary>
        /// Set once storage has loaded and the handler is attached, so that setup runs only once.
        /// </summary>
        bool initialized;
        ScreenMedals screen;

        /// <summary>
        /// Null until storage loading completes, so shoulder input does nothing before then.
        /// </summary>
        List<string> gamerTags;
        int index;
        /// <summary>
        /// Kept so the same delegate instance can be removed from SignInChanged in InterfaceCancel.
        /// </summary>
        EventHandler signInChanged;
        #endregion
        #region Other Methods
        public override bool InterfaceInput(Controller controller)
        {
            int newIndex = index;
            // Adding Count−1 instead of subtracting 1 keeps the value non-negative before the
            // modulo. For example, with index 0 and 3 tags the result is 2. Until storage has
            // loaded there are no tags, and the shoulders do nothing.
            if (gamerTags != null && controller.WasPressed(Buttons.LeftShoulder))
                newIndex = index + gamerTags.Count - 1;
            if (gamerTags != null && controller.WasPressed(Buttons.RightShoulder))
                newIndex = index + 1;
            // The Count check avoids a modulo by zero when the list is empty.
            if (gamerTags != null && gamerTags.Count > 0)
                newIndex = newIndex % gamerTags.Count;
            if (newIndex != index)
            {
                index = newIndex;
                Globals.AudioService.PlayMenuSound(@"Select");
                UpdateAccount();
            }

            bool goCompleteScreen = false;
            // Medals form two rows of six, indices 0–5 and 6–11. Left and right stop at the ends
            // of a row instead of crossing into the other row.
            int oldSelection = Globals.Interface.GetScreenSelected(screen);
            int newSelection = oldSelection;

            if (controller.WasPressed(Buttons.DPadLeft) ||
                controller.WasPressed(Buttons.LeftThumbstickLeft) ||
                controller.WasPressed(Buttons.RightThumbstickLeft))
            {
                newSelection -= 1;
                // Moving left from 0 stays at 0, and from 6 (start of the second row) the step to
                // 5 is undone.
                if (newSelection == -1)
                    newSelection = 0;
                if (newSelection == 5)
                    newSelection = 6;
            }
            if (controller.WasPressed(Buttons.DPadRight) ||
                controller.WasPressed(Buttons.LeftThumbstickRight) ||
                controller.WasPressed(Buttons.RightThumbstickRight))
            {
                newSelection += 1;
                // Moving right from 5 or from 11 is undone the same way.
                if (newSelection == 6)
                    newSelection = 5;
                if (newSelection == 12)
                    newSelection = 11;
            }
            if (controller.WasPressed(Buttons.DPadDown) ||
                controller.WasPressed(Buttons.LeftThumbstickDown) ||
                controller.WasPressed(Buttons.RightThumbstickDown))
            {
                // Down moves from the top row to the same column below, for example 3 to 9; in the
                // bottom row it leaves the selection as it is.
                if (newSelection < 6)
                    newSelection += 6;
                // Up or down sets the return value to true even when the selection does not
                // change.
                goCompleteScreen = true;
            }
            if (controller.WasPressed(Buttons.DPadUp) ||
                controller.WasPressed(Buttons.LeftThumbstickUp) ||
                controller.WasPressed(Buttons.RightThumbstickUp))
            {
                if (newSelection >= 6)
                    newSelection -= 6;
                goCompleteScreen = true;
            }

            if (newSelection != oldSelection)
            {
                Globals.Interface.SetScreenSelected(screen, newSelection);
                Globals.AudioService.PlayMenuSound(@"Select");
            }

            return goCompleteScreen;
        }
        #endregion
        #region Other Methods
        public override void InterfaceCancel()
        {
            // Removing the handler before switching states stops later sign-in changes from
            // rebuilding this state's tags.
            XnaGamerServices.SignInChanged -= signInChanged;
            Globals.Game.SetState(new StateMenu());
        }
        #endregion
        #region Other Methods
        public override void Update(double time)
        {
            // The screen is created on the first Update; InterfaceInput and UpdateAccount both use
            // it.
            if (screen == null)
            {
                screen = new ScreenMedals();
                Globals.Interface.SetScreen(screen);

                // If load is not finished, start the background animation.
                if (!Globals.Storage.IsLoadComplete)
                    Globals.Interface.StartBackground();
            }

            // Nothing below runs until storage has finished loading, so gamerTags stays null until
            // then.
            if (!Globals.Storage.IsLoadComplete)
                return;

            if (!initialized)
            {
                Globals.Interface.StopBackground();

                signInChanged = delegate(object sender, EventArgs e)
                {
                    UpdateGamerTags();
                };
                // From now on, any sign-in or sign-out rebuilds the tag list and resets the shown
                // account.
                XnaGamerServices.SignInChanged += signInChanged;

                UpdateGamerTags();

                initialized = true;
            }
        }
        #endregion
        #region Other Methods
        void UpdateGamerTags()
        {
            GameStorageData storageData = Globals.Storage.StorageData;
            if (storageData != null)
            {
                // Saved account tags come first, in the dictionary's key order.
                gamerTags = new List<string>(storageData.Accounts.Keys);
            }
            else
            {
                gamerTags = new List<string>();
            }
            index = 0;
            // Signed-in tags that are not yet saved are appended without duplicates. If the main
            // controller is signed in, index moves to its tag; otherwise it stays 0.
            foreach (Controller controller in Globals.Controllers)
            {
                string t = controller.GamerTag;
                if (t != null)
                {
                    if (!gamerTags.Contains(t))
                        gamerTags.Add(t);
                    if (controller == Globals.MainController)
                    {
                        index = gamerTags.IndexOf(t);
                        if (index < 0 || index >= gamerTags.Count)
                            index = 0;
                    }
                }
            }

            UpdateAccount();
        }
        #endregion
        #region Other Methods
        void UpdateAccount()
        {
            AccountData account = null;
            // An account is chosen only when a storage device is present and index is in range.
            // Otherwise the screen receives null and shows a message instead.
            if (Globals.Storage.IsDevicePresent && gamerTags != null &&
                index >= 0 && index < gamerTags.Count)
            {
                string tag = gamerTags[index];

                GameStorageData gameStorageData = Globals.Storage.StorageData;
                // A tag with no saved data, such as a signed-in gamer not yet saved, gets a new
                // AccountData so it can still be shown.
                if (gameStorageData == null || !gameStorageData.Accounts.TryGetValue(tag, out account))
                    account = new AccountData(tag);
            }

            // gamerTags is non-null on every path that reaches here. More than one tag turns on
            // the browse arrows.
            screen.UpdateAccount(account, gamerTags.Count > 1, Globals.Storage.IsDevicePresent);
        }
        #endregion
    }
}
