/*
 * Runs the end of a game: waits a short delay, pauses the session, shows a ScreenGameOver built
 * from the session's results, awards multiplayer medals and then acts on the menu choice. Update
 * does its setup once and builds the screen once, guarded by initialized and by screen being null.
 * A SignInChanged subscription keeps player names and the buy flag current on the screen, and both
 * the restart and cancel paths remove it before changing state.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;

#endregion // Using Statements

namespace Boost
{
    internal class StateGameOver : State
    {
        #region Methods

        public override void Update(double time)
        {
            if (!initialized)
            {
                // First update only: controllers are reset, the main controller drives the
                // interface and every avatar holds station until the screen appears.
                Controller.ResetControllers();
                Globals.MainController.Target = Globals.Interface;
                foreach (Boost.Avatar avatar in Globals.Session.Avatars)
                {
                    if (avatar != null)
                    {
                        avatar.StartStationKeeping();
                    }
                }
                
                delay = Delay;
                initialized = true;
            }

            // Counts down in the units of time and stops at 0; with Delay 2.5 and steps of 0.5 the
            // screen is built on the fifth update.
            delay = Math.Max(0f, delay - (float)time);
            if (delay <= 0f && screen == null)
            {
                this.results = Globals.Session.Results;
                // Both branches pause; the first argument is true only for an unfinished level,
                // which is also when game-over music starts.
                if (!results.LevelComplete)
                {
                    Globals.AudioService.PlayMenuMusic(Globals.GameOverMusic);
                    Globals.Session.Pause(true, false);
                }
                else
                {
                    Globals.Session.Pause(false, false);
                }

                // A completed credits level hands over to StateGameOverCredits before any screen
                // or subscription is made.
                if (Globals.Session.LevelInfo.LevelType == LevelType.Credits && results.LevelComplete)
                {
                    Globals.Game.SetState(new StateGameOverCredits());
                    return;
                }

                screen = ConstructScreen();

                // Subscribing and calling once fills names and the buy flag before the screen is
                // shown; InterfaceCancel and restart unsubscribe.
                XnaGamerServices.SignInChanged += UpdateSignIn;
                UpdateSignIn(this, EventArgs.Empty);
                Globals.Interface.SetScreen(screen);

                AwardMedals();
                Globals.Interface.HurryMedals();
            }
        }

        private ScreenGameOver ConstructScreen()
        {
            // Maps level type and outcome to title and statistics kind; restart is allowed only
            // when the level was not completed, for every type.
            if (Globals.Session.LevelInfo.LevelType == LevelType.Credits || Globals.Session.LevelInfo.LevelType == LevelType.PracticeCube)
            {
                return new ScreenGameOver(results.LevelComplete ? GameOverTitle.Logo : GameOverTitle.GameOver, GameOverStatistics.None, !results.LevelComplete);
            }
            else if (Globals.Session.LevelInfo.LevelType == LevelType.Trial)
            {
                return new ScreenGameOver(results.LevelComplete ? GameOverTitle.None : GameOverTitle.GameOver, GameOverStatistics.None, !results.LevelComplete);
            }
            else if (Globals.Session.IsSinglePlayer)
            {
                return new ScreenGameOver(results.LevelComplete ? GameOverTitle.Logo : GameOverTitle.GameOver, GameOverStatistics.Gates, !results.LevelComplete);
            }
            else
            {
                return new ScreenGameOver(results.LevelComplete ? GameOverTitle.Winner : GameOverTitle.GameOver, GameOverStatistics.WinLoss, !results.LevelComplete);
            }
        }

        public override void InterfaceSelect(int menuItem)
        {
            if (menuItem == 0)
            {
                // Option 0 is buy when buying is possible; the purchase prompt opens and selection
                // is set back to 0 so the player stays on this screen.
                if (canBuy && XnaGamerServices.IsTrialMode)
                {
                    XnaGamerServices.BuyGame(Globals.MainController);
                    Globals.Interface.SetScreenSelected(screen, 0);
                    return;
                }
                else if (!results.LevelComplete)
                {
                    Globals.AudioService.PlayLevelMusic(null);
                    Globals.AudioService.PlayMenuMusic(null);
                    Globals.Session.Reset();
                    Globals.Session.UnPause();
                    XnaGamerServices.SignInChanged -= UpdateSignIn;
                    // A single player starts at once; in multiplayer the avatars hold station
                    // again while StateGameStart runs.
                    if (Globals.Session.IsSinglePlayer)
                    {
                        Globals.Session.StartGame();
                        Globals.Game.SetState(new StateGame());
                    }
                    else
                    {
                        foreach (Boost.Avatar avatar in Globals.Session.Avatars)
                        {
                            if (avatar != null)
                            {
                                avatar.StartStationKeeping();
                            }
                        }
                        Globals.Game.SetState(new StateGameStart(null));
                    }
                    return;
                }
            }
            // Option 1, or option 0 when neither buy nor restart applies, leaves for the lobby.
            this.InterfaceCancel();
        }

        public override void InterfaceCancel()
        {
            Globals.AudioService.PlayLevelMusic(null);
            GameSession.KillSession();
            XnaGamerServices.SignInChanged -= UpdateSignIn;
            Globals.Game.SetState(new StateLobby(Globals.Session.LevelInfo.Lobby));
        }

        private void UpdateSignIn(object sender, EventArgs e)
        {
            // Display names fall back from gamer tag to avatar colour name to controller name, all
            // lower-cased, and each description is reformatted with the new name.
            for (int i = 0; i < results.Results.Count; i++)
            {
                PlayerResult result = results.Results[i];
                Boost.Controller c = result.Controller;
                if (c.IsSignedIn)
                {
                    result.DisplayName = c.GamerTag.ToLower();
                }
                else
                {
                    if (result.AvatarColor != null)
                    {
                        result.DisplayName = result.AvatarColor.Name.ToLower();
                    }
                    else
                    {
                        result.DisplayName = c.DisplayName.ToLower();
                    }
                }
                result.DisplayDesc = String.Format(result.DescFormat, result.DisplayName);
            }

            canBuy = XnaGamerServices.CanBuyGame(Globals.MainController);
            // Names are set before UpdateStats because the screen builds its winner line from
            // Results[0].DisplayName.
            screen.UpdateStats(results, canBuy);
        }

        private void AwardMedals()
        {
            // MP medals
            if (Globals.Session.LevelInfo.LevelType == LevelType.Multiplayer && !Globals.Session.IsSinglePlayer && results.LevelComplete && results.Results.Count > 0)
            {
                Avatar avatar = results.Results[0].Avatar;
                Globals.Session.AwardMedal(avatar, MedalName.MpWonGame);

                // With no checkpoints in the level the loop never runs and allCheckpoints stays
                // true.
                bool allCheckpoints = true;
                for (int i = 0; i < Globals.Level.Checkpoints.Count; i++)
                {
                    if (avatar.GetCheckpoint(i) != CheckpointAward.Won)
                    {
                        allCheckpoints = false;
                    }
                }
                if (allCheckpoints)
                {
                    Globals.Session.AwardMedal(avatar, MedalName.MpAllCheckpoints);
                }

                // Perfect needs every checkpoint won and full health, so it always comes with the
                // all-checkpoints medal.
                if (allCheckpoints && avatar.IsFullHealth)
                {
                    Globals.Session.AwardMedal(avatar, MedalName.MpPerfect);
                }
            }
        }

        #endregion // Methods

        #region Fields

        private const float Delay = 2.5f;

        private bool initialized;
        private float delay;
        private ScreenGameOver screen;
        private GameResults results;
        private bool canBuy;

        #endregion // Fields
    }
}
