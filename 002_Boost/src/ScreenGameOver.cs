/*
 * Draws the end-of-game screen: an optional title, one statistics row per player and a one- or
 * two-item menu. Layout follows the title and statistics kinds fixed at construction, plus whether
 * restart is allowed. UpdateStats can be called again at any time and swaps in new results, the
 * winner line and the buy flag together under a lock. Render copies those three under the same
 * lock before drawing, so each frame sees one consistent set. StateGameOver calls UpdateStats
 * before showing the screen.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;

#endregion // Using Statements

namespace Boost
{
    internal class ScreenGameOver : Screen
    {
        #region Constants

        /// <summary>
        /// Column x positions for the checkpoints count, deaths count and description in win/loss
        /// rows.
        /// </summary>
        private const float WinX = 400f;
        private const float LossX = 500f;
        private const float DescX = 600f;
        /// <summary>
        /// Vertical step between rows; Baseline is the text offset within a row and between two
        /// menu entries.
        /// </summary>
        private const float Spacing = 70f;
        private const float Baseline = 40f;

        #endregion // Constants

        #region Constructors

        public ScreenGameOver(GameOverTitle t, GameOverStatistics s, bool restart)
        {
            this.title = t;
            this.statistics = s;
            this.canRestart = restart;

            this.resultsLock = new Object();
        }

        #endregion // Constructors

        #region Fields

        private GameOverTitle title;
        private GameOverStatistics statistics;
        /// <summary>
        /// Buy flag read by MenuOptionCount; Render uses the copy taken under the lock instead.
        /// </summary>
        private bool canBuy;
        private bool canRestart;

        private Object resultsLock;
        private GameResults results;
        private string resultsWinner;
        private bool resultsCanBuy;

        #endregion // Fields

        #region Screen Interface

        public override int MenuOptionCount
        {
            get
            {
                // Two options (buy or restart, then back to main menu) when either applies,
                // otherwise one.
                return (canRestart || (XnaGamerServices.IsTrialMode && canBuy)) ? 2 : 1;
            }
        }

        public override bool OverlaysGameplay
        {
            get
            {
                // A titled screen dims the game beneath it; with no title (the end of the trial)
                // the game stays bright under the lower menu.
                return title != GameOverTitle.None;
            }
        }

        #endregion // Screen Interface

        #region Methods

        public void UpdateStats(GameResults r, bool cb)
        {
            this.canBuy = cb;

            string rw;
            if (r.Results.Count > 0)
            {
                // Results[0] is taken as the winner; with no results the line is empty.
                rw = String.Format("winner: {0}", r.Results[0].DisplayName);
            }
            else
            {
                rw = "";
            }

            // The three values change together inside the lock, so Render never mixes old and new.
            lock (resultsLock)
            {
                results = r.Duplicate();
                resultsWinner = rw;
                resultsCanBuy = cb;
            }
        }

        public override void Render()
        {
            GameResults localResults;
            string localWinner;
            bool localCanBuy;

            lock (resultsLock)
            {
                localResults = results;
                localWinner = resultsWinner;
                localCanBuy = resultsCanBuy;
            }

            // draw title
            if (statistics != GameOverStatistics.None && title != GameOverTitle.Logo)
            {
                DrawString(FontSize.Font36, 640f, 120f, "statistics");
            }

            // Worked layout for the Winner title with two WinLoss rows: y goes 200, then 280 after
            // the title, then 315 after the centring step, giving rows at 315 and 385.
            float y = 200f;

            // extra spacing when we dont have a winner
            if (title == GameOverTitle.GameOver && statistics == GameOverStatistics.Gates && localResults.Results.Count == 1)
            {
                y += Spacing;
            }

            // Draw Title
            switch (title)
            {
                case GameOverTitle.Winner:
                    if (localResults.Results.Count > 0)
                    {
                        DrawString(FontSize.Font36, Anchor.Middle, false, localResults.Results[0].AvatarColor.UIColor, 640f, y, localWinner);
                    }
                    y += 80f;
                    break;

                case GameOverTitle.GameOver:
                    DrawString(FontSize.Font36, Anchor.Middle, 640f, y, "- game over -");
                    y += 80f;
                    break;

                case GameOverTitle.Logo:
                    DrawLogo();
                    // The logo takes the upper area, so content continues from a fixed 420.
                    y = 420f;
                    break;

                case GameOverTitle.None:
                    y += 80f;
                    break;
            }

            if (statistics != GameOverStatistics.None)
            {
                if (statistics == GameOverStatistics.WinLoss)
                {
                    // adjust spacing to cene the bar graph
                    y += (4 - localResults.Results.Count) * Spacing * .25f;

                    // Draw headings
                    DrawString(FontSize.Font18, Anchor.Middle, WinX, y - 20f, "checkpoints");
                    DrawString(FontSize.Font18, Anchor.Middle, LossX, y - 20f, "deaths");
                }

                // Rows
                for (int i = 0; i < localResults.Results.Count; i++)
                {
                    PlayerResult pr = localResults.Results[i];
                    // Each row draws a coloured stat bar, the avatar 58 below the row top and text
                    // on the row's baseline.
                    DrawQuad(266f, y, batchB.StatBar, pr.AvatarColor.UIColor);
                    DrawAvatar(280f, y + 58f, pr.AvatarColor, 1f);

                    if (statistics == GameOverStatistics.Gates)
                    {
                        DrawString(FontSize.Font22, Anchor.Middle, 640f, y + Baseline, pr.DisplayDesc);
                    }
                    else if (statistics == GameOverStatistics.WinLoss)
                    {
                        DrawString(FontSize.Font22, Anchor.Middle, WinX, y + Baseline, pr.WinString);
                        DrawString(FontSize.Font22, Anchor.Middle, LossX, y + Baseline, pr.LossString);
                        DrawString(FontSize.Font22, Anchor.Left, DescX, y + Baseline, pr.DisplayDesc);
                    }

                    y += Spacing;
                }

                // Draw menu.
                if (isTrialMode && localCanBuy)
                {
                    DrawString(FontSize.Font22, Anchor.Middle, selection == 0, 640f, 595f, "buy game");
                    DrawString(FontSize.Font22, Anchor.Middle, selection == 1, 640f, 630f, "back to main menu");
                }
                else if (canRestart)
                {
                    DrawString(FontSize.Font22, Anchor.Middle, selection == 0, 640f, 595f, "restart");
                    DrawString(FontSize.Font22, Anchor.Middle, selection == 1, 640f, 630f, "back to main menu");
                }
                else
                {
                    DrawBBack();
                }
            }
            else
            {
                // Draw menu.
                if (title == GameOverTitle.None)
                {
                    // Without a title the menu sits lower at 540, over the undimmed game noted in
                    // OverlaysGameplay.
                    y = 540f;
                }
                else
                {
                    y = 420f;
                }

                if (isTrialMode && localCanBuy)
                {
                    DrawString(FontSize.Font30, Anchor.Middle, selection == 0, 640f, y, "buy game");
                    DrawString(FontSize.Font30, Anchor.Middle, selection == 1, 640f, y + Baseline, "back to main menu");
                }
                else if (canRestart)
                {
                    DrawString(FontSize.Font30, Anchor.Middle, selection == 0, 640f, y, "restart");
                    DrawString(FontSize.Font30, Anchor.Middle, selection == 1, 640f, y + Baseline, "back to main menu");
                }
                else
                {
                    // A lone entry is moved down 20 so it sits midway between the two-entry
                    // positions.
                    DrawString(FontSize.Font30, Anchor.Middle, selection == 0, 640f, y + 20f, "back to main menu");
                }
            }
        }

        #endregion // Methods
    }
}
