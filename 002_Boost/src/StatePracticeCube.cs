/*
 * Game state for the practice level. Its first Update sets everything up: the interface moves
 * underneath, a one-point camera route is installed, and a session starts with two station-keeping
 * practice dummies. Every controller is then routed through an intercept pointing back here, and
 * only the main controller gets an avatar. Input lets other controllers join with A or Start and
 * leave with B or Back; SessionOver tears the session down and returns to the instructions state.
 */
namespace Boost
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    internal class StatePracticeCube : State, IControllable
    {
        private bool initialized;
        private ScreenPracticeCube screen;
        private Controller lastDropOut;
        private Avatar[] practiceDummies;

        public override void Update(double time)
        {
            if (!this.initialized)
            {
                Globals.Interface.StopBackground();
                Globals.Game.InterfaceUnderneath = true;

                this.screen = new ScreenPracticeCube();
                Globals.Interface.SetScreen(this.screen);

                // One segment from the origin to the origin, so the route gives the camera nowhere
                // to travel.
                Globals.Level.CameraRoute = new Route();
                Globals.Level.CameraRoute.Segments.Add(new RouteSegment(Vector2.Zero, Vector2.Zero, Vector2.Zero, 0));

                Globals.Session = new GameSession(LevelInfo.PracticeCube);

                this.practiceDummies = new Avatar[2];
                // Dummy positions are given in pixels and converted to metres.
                this.practiceDummies[0] = Globals.Session.AddAvatar(AvatarColor.PracticeDummy, new Vector2(-375, 100) * Camera.MetersPerPixel);
                this.practiceDummies[1] = Globals.Session.AddAvatar(AvatarColor.PracticeDummy, new Vector2(-175, 100) * Camera.MetersPerPixel);
                this.practiceDummies[0].IsPracticeDummy = true;
                this.practiceDummies[1].IsPracticeDummy = true;
                this.practiceDummies[0].StartStationKeeping();
                this.practiceDummies[1].StartStationKeeping();

                // Take full control of all the controllers.

                for (var i = 0; i < Globals.Controllers.Length; i += 1)
                {
                    var controller = Globals.Controllers[i];
                    var intercept = new ControlIntercept();

                    intercept.Intercept = this;

                    // Other controllers get an intercept with no target; Input adds their avatar
                    // when they press A or Start.
                    if (controller == Globals.MainController)
                    {
                        var avatar = Globals.Session.AddAvatar();
                        avatar.SetController(controller);
                        intercept.Target = avatar;
                    }

                    controller.Target = intercept;
                }

                Globals.Session.StartGame();
                this.initialized = true;
            }
        }

        public bool Input(Controller controller)
        {
            // A controller whose target is not a ControlIntercept is left alone.
            var intercept = controller.Target as ControlIntercept;
            if (intercept == null)
            {
                return false;   // Keep processing.
            }

            var avatar = intercept.Target as Avatar;

            if (controller.WasPressed(Buttons.A) || controller.WasPressed(Buttons.Start))
            {
                // An avatar is only added when this controller has none, so repeated presses add
                // no more.
                if (avatar == null)
                {
                    Avatar a = Globals.Session.AddAvatar();
                    a.SetController(controller);

                    intercept.Intercept = this;
                    intercept.Target = a;

                    controller.Target = intercept;
                }
            }

            if (controller.WasPressed(Buttons.B) || controller.WasPressed(Buttons.Back))
            {
                if (avatar != null)
                {
                    Globals.Session.DropOut(avatar.Index);
                    // Remembered so SessionOver can hand the menu to whoever left last.
                    this.lastDropOut = controller;
                    intercept.Target = null;

                    // Drop everyone out when the master drops out.

                    if (controller == Globals.MainController)
                    {
                        // Every non-null avatar in the session is dropped out, not just this
                        // controller's.
                        foreach (var a in Globals.Session.Avatars)
                        {
                            if (a != null)
                            {
                                Globals.Session.DropOut(a.Index);
                            }
                        }
                    }
                }
            }

            return false;   // Don't stop processing.
        }

        public override void SessionOver()
        {
            Globals.Game.InterfaceUnderneath = false;

            // Dispose of the practice dummies.

            Globals.Session.DropOut(this.practiceDummies[0].Index);
            Globals.Session.DropOut(this.practiceDummies[1].Index);
            this.practiceDummies[0] = null;
            this.practiceDummies[1] = null;

            GameSession.KillSession();

            // The controller that dropped out last becomes main controller and, after the reset,
            // is pointed back at the interface.
            Globals.MainController = this.lastDropOut;
            Controller.ResetControllers();
            Globals.MainController.Target = Globals.Interface;
            Globals.Game.SetState(new StatePracticeInstructions());
        }
    }
}
