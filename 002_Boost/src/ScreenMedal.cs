/*
 * Draws one medal award notice: a fixed background, then either the medal's icon and name or, when
 * no medal is given, a practice-dummy avatar with an unlock message, plus the player's lowercased
 * gamertag in their avatar colour.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Boost.Engine.Lifetime;

namespace Boost
{
    // Queued medal notification
    internal class ScreenMedal : Screen
    {
        // Constants
        private const float X = 365, Y = 495;

        // State
        private string displayTag;
        private AvatarColor avatarColor;
        private Medal medal;

        // Constructor
        public ScreenMedal(string gamerTag,AvatarColor c,Medal m)
        {
            displayTag = gamerTag.ToLower();
            avatarColor = c;
            medal = m;
        }

        // Draw the quad
        public override void Render()
        {
            DrawQuad(X, Y, batchB.MedalAwardBg, Color.White);
            if (medal != null)
            {
                // Centres the selection backing on the icon slot at 397,527, sized from
                // MedalIconLocked: with a 64-pixel icon and an 80-pixel backing, x = 397 + (64 -
                // 80) * 0.5 = 389, so it overhangs 8 pixels on each side.
                DrawQuad(397 + (batchB.MedalIconLocked.Width - batchB.MedalIconSelectedBack.Width) * 0.5f,
                    527 + (batchB.MedalIconLocked.Height - batchB.MedalIconSelectedBack.Height) * 0.5f, batchB.MedalIconSelectedBack, Color.White);
                DrawQuad(397, 527, batchB.MedalIcons[(int)medal.Name], Color.White);
                DrawString(FontSize.Font22, Anchor.Right, 865, 585, medal.DisplayName);
            }
            else
            {
                DrawAvatar(395, 585, AvatarColor.PracticeDummy, 1);
                DrawString(FontSize.Font22, Anchor.Right, 865, 585, "opo unlocked!");
            }
            DrawString(FontSize.Font30, Anchor.Left, false, avatarColor.UIColor, 490, 555, displayTag);
        }
    }
}
