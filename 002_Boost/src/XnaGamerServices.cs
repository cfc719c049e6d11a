/*
 * Wraps the XNA GamerServices calls the game uses. Any exception they throw is swallowed, and the
 * caller gets a default result instead: false, null or no action. Initialize connects the
 * dispatcher to the rendering service's window and subscribes to sign-in, sign-out and
 * title-update notifications, while Update pumps the dispatcher. On sign-in or sign-out, each
 * controller's gamer tag and display name are refreshed, then SignInChanged is raised. Initialize
 * must run before any sign-in event, because the empty handler it adds keeps the handler field
 * non-null when OnSignedIn and OnSignedOut invoke it.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Boost.Engine;
#endregion


namespace Boost
{
    /// <summary>
    /// A class used to help initialize the Xna.Framework.GamerServices library.
    /// </summary>
    static class XnaGamerServices
    {
        #region Properties
        /// <summary>
        /// Backing delegate for SignInChanged; it is written only through CompareExchange in the
        /// add and remove accessors.
        /// </summary>
        static EventHandler SignInChangedHandler;
        public static bool IsGuideVisible
        {
            get
            {
                // Any exception from the Guide is reported as not visible.
                try
                {
                    return Guide.IsVisible;
                }
                catch
                {
                }

                return false;
            }
        }

        public static bool IsTrialMode
        {
            get
            {
                try
                {
                    // Any exception here is reported as not trial mode.
                    return Guide.IsTrialMode;
                }
                catch
                {
                }

                return false;
            }
        }

        public static event EventHandler SignInChanged
        {
            // Lock-free add: combine the new handler with the list that was read, then publish
            // only if the field still holds that list. CompareExchange returns the value it found;
            // a mismatch means another thread changed the field, so the loop retries from that
            // value.
            add
            {
                EventHandler oldHandler;
                EventHandler newHandler = SignInChangedHandler;
                                                
                do
                {
                    oldHandler = newHandler;
                    EventHandler newDelegate = (EventHandler)Delegate.Combine(
                        oldHandler, value);
                    newHandler = System.Threading.Interlocked.CompareExchange(
                         ref SignInChangedHandler, newDelegate, oldHandler);
                }
                while (newHandler != oldHandler);                  
            }
            remove
            {
                // Remove uses the same retry loop, with Delegate.Remove in place of Combine.
                EventHandler oldHandler;
                EventHandler newHandler = SignInChangedHandler;

                do
                {
                    oldHandler = newHandler;
                    EventHandler newDelegate = (EventHandler)Delegate.Remove(
                        oldHandler, value);
                    newHandler = System.Threading.Interlocked.CompareExchange(
                         ref SignInChangedHandler, newDelegate, oldHandler);
                }
                while (newHandler != oldHandler);                   
            }
        }
        #endregion
        
        #region GamerServices
        public static void Initialize()
        {
            //added empty function in case if for some reason an objetive doesn't listens to sign in chanages (but they always should)
            SignInChanged += delegate(object sender, EventArgs e) { return; };

            // The steps run in order inside one try, so if one throws, every step after it is
            // skipped.
            try
            {
                if (!GamerServicesDispatcher.IsInitialized)
                    GamerServicesDispatcher.Initialize(Services.RenderingService.GetXnaServiceProvider());

                GamerServicesDispatcher.WindowHandle = Services.RenderingService.WindowHandle;

                GamerServicesDispatcher.InstallingTitleUpdate += OnInstallingTitleUpdate;
                SignedInGamer.SignedIn += OnSignedIn;
                SignedInGamer.SignedOut += OnSignedOut;

                // Fills in tags for controllers whose gamers were signed in before the events were
                // hooked.
                UpdateControllerGamerServices();
            }
            catch
            {
            }
        }

        public static void Update()
        {
            try
            {
                GamerServicesDispatcher.Update();
            }
            catch
            {
            }
        }

        public static void SignIn(PlayerIndex index)
        {
            try
            {
                // Opens the sign-in panel with one pane and without requiring online profiles.
                Guide.ShowSignIn(1, false);
            }
            catch
            {
            }
        }

        public static void SetPresence(PlayerIndex index, GamerPresenceMode mode, int value)
        {
            try
            {
                SignedInGamer gamer = GetSignedInGamer(index);
                // The type test is false for null, so nothing happens when no gamer is signed in
                // on that index.
                if (gamer is SignedInGamer)
                {
                    gamer.Presence.PresenceMode = mode;
                    // A negative value leaves the current presence value unchanged; only the mode
                    // is set.
                    if (value >= 0)
                        gamer.Presence.PresenceValue = value;
                }
            }
            catch
            {
            }
        }

        public static bool CanBuyGame(Controller controller)
        {
            try
            {
                SignedInGamer gamer = GetSignedInGamer(controller.Index);
                // A purchase needs a signed-in gamer on the controller's index who has the
                // purchase-content privilege.
                if (gamer == null)
                    return false;

                if (!gamer.Privileges.AllowPurchaseContent)
                    return false;

                return true;
            }
            catch
            {
            }

            return false;
        }

        public static void BuyGame(Controller controller)
        {
            try
            {
                Guide.ShowMarketplace(controller.Index);
            }
            catch
            {
            }
        }

        static void OnInstallingTitleUpdate(object sender, EventArgs e)
        {
            // The game has to exit while it downloads if we want to get the new games.
            Globals.Game.Quit();
        }

        static void OnSignedIn(object sender, SignedInEventArgs e)
        {
            // Controllers are refreshed before the event is raised, so handlers such as the medals
            // menu read current gamer tags.
            UpdateControllerGamerServices();
            SignInChangedHandler(null, EventArgs.Empty);
        }


        static void OnSignedOut(object sender, SignedOutEventArgs e)
        {
            UpdateControllerGamerServices();
            SignInChangedHandler(null, EventArgs.Empty);
        }

        static void UpdateControllerGamerServices()
        {
            foreach (Controller controller in Globals.Controllers)
            {
                // Each controller has its own try, so a failure on one does not stop the others
                // from being refreshed.
                try
                {
                    SignedInGamer gamer = GetSignedInGamer(controller.Index);
                    // A controller with nobody signed in on its index gets a null tag and a null
                    // name.
                    if (gamer != null)
                        controller.UpdateGamerServices(gamer.Gamertag, gamer.DisplayName);
                    else
                        controller.UpdateGamerServices(null, null);
                }
                catch
                {
                }
            }
        }

        static SignedInGamer GetSignedInGamer(PlayerIndex index)
        {
            try
            {
                // Linear search by PlayerIndex. It returns null when nobody is signed in on that
                // index or when the lookup throws.
                for (int i = 0; i < SignedInGamer.SignedInGamers.Count; ++i)
                {
                    SignedInGamer gamer = SignedInGamer.SignedInGamers[i];
                    if (gamer != null && gamer.PlayerIndex == index)
                        return gamer;
                }
            }
            catch
            {
            }

            return null;
        }

        #endregion
    }
}
