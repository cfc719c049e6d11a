/*
 * Draws the medal collection for one account: a title, the account's lowercased gamer tag, browse
 * arrows when several accounts exist, one icon per medal, and the text for the selected medal.
 * UpdateAccount stores a duplicated account and its flags under accountLock, and Render copies the
 * same fields under that lock before drawing. That way one frame never mixes an old account with
 * new flags. With no account, Render shows a message chosen by whether a storage device is
 * present.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Boost
{
    /// <summary>
    /// A screen to display player's statistics.
    /// </summary>
    class ScreenMedals : Screen
    {
        #region Constructor
        public ScreenMedals()
        {
            // The lock object has to exist before UpdateAccount or Render is first called.
            accountLock = new object();
        }
        #endregion
        #region Fields
        readonly object accountLock;
        AccountData account;
        /// <summary>
        /// True when more than one gamer tag can be browsed; it decides whether the browse arrows
        /// are drawn.
        /// </summary>
        bool accountIsNotOnlyOne;
        bool accountIsDevicePresent;
        string displayGamerTag;
        #endregion
        #region Properties
        public override bool HasBackground { get { return true; } }
        #endregion
        #region Properties
        public override InterfaceColors BackgroundColors { get { return InterfaceColors.Purple; } }
        #endregion
        #region Properties
        public override InterfaceElements BackgroundElements
        {
            get
            {
                return InterfaceElements.Hills | InterfaceElements.Ground | InterfaceElements.Flowers;
            }
        }
        #endregion
        #region Properties
        public override int MenuOptionCount
        {
            get
            {
                // One option per entry in Medal.Medals, so selection indexes that array directly
                // in Render.
                return Medal.Medals.Length;
            }
        }
        #endregion
        #region Other Methods
        public void UpdateAccount(AccountData newAccount, bool isNotOnlyOne, bool isDevicePresent)
        {
            // Keep a copy of the account data for drawing.
            string newDisplayGamerTag = null;
            if (newAccount != null)
            {
                // Duplicate and ToLower run before the lock is taken, so the lock only covers the
                // four assignments.
                newAccount = newAccount.Duplicate();
                newDisplayGamerTag = newAccount.GamerTag.ToLower();
            }

            lock (accountLock)
            {
                account = newAccount;
                accountIsNotOnlyOne = isNotOnlyOne;
                accountIsDevicePresent = isDevicePresent;
                displayGamerTag = newDisplayGamerTag;
            }
        }
        #endregion
        #region Other Methods
        public override void Render()
        {
            // Get data.
            AccountData myAccount;
            string myDisplayGamerTag;
            bool myAccountIsNotOnlyOne, myAccountIsDevicePresent;
            // Copying into locals under the lock lets the drawing below use one matching account,
            // tag and pair of flags, even if UpdateAccount runs meanwhile.
            lock (accountLock)
            {
                myAccount = account;
                myDisplayGamerTag = displayGamerTag;
                myAccountIsNotOnlyOne = accountIsNotOnlyOne;
                myAccountIsDevicePresent = accountIsDevicePresent;
            }

            // Draw.
            DrawString(FontSize.Font36, GlobalConstants.TargetWidth / 2, 120, "medals");
            if (myAccount != null)
            {
                // The tag was already lowercased in UpdateAccount.
                DrawString(FontSize.Font30, 640, 180, myDisplayGamerTag);

                if (myAccountIsNotOnlyOne)
                {
                    DrawQuad(300, 150, batchB.ArrowLeft, Color.White);
                    DrawQuad(GlobalConstants.TargetWidth - 300 - batchB.ArrowRight.Width, 150, batchB.ArrowRight, Color.White);
                }

                for (int i = 0; i < Medal.Medals.Length; ++i)
                {
                    Medal medal = Medal.Medals[i];

                    // Get texture.
                    Texture2D texture = null;
                    // An earned medal shows its own icon from MedalIcons at the medal's index; an
                    // unearned one shows the shared locked icon.
                    bool containsMedal = myAccount.Medals.Contains(medal.Name);
                    if (containsMedal)
                        texture = batchB.MedalIcons[i];
                    else
                        texture = batchB.MedalIconLocked;

                    if (i == selection)
                    {
                        // The back plate is centred on the icon by offsetting it by half the size
                        // difference. A 100-pixel icon over a 120-pixel plate starts the plate 10
                        // pixels up and to the left.
                        DrawQuad(medal.Position.X + (texture.Width - batchB.MedalIconSelectedBack.Width) * 0.5f, medal.Position.Y + (texture.Height - batchB.MedalIconSelectedBack.Height) * 0.5f, batchB.MedalIconSelectedBack, Color.White);
                        // Locked medals show a placeholder title and their locked descriptions
                        // instead of the real ones.
                        if (containsMedal)
                        {
                            DrawString(FontSize.Font30, Anchor.Middle, 640, 450, medal.DisplayName);
                            DrawString(FontSize.Font22, Anchor.Middle, 640, 500, medal.DescriptionA);
                            DrawString(FontSize.Font22, Anchor.Middle, 640, 540, medal.DescriptionB);
                        }
                        else
                        {
                            DrawString(FontSize.Font30, Anchor.Middle, 640, 450, "unknown medal");
                            DrawString(FontSize.Font22, Anchor.Middle, 640, 500, medal.LockedDescriptionA);
                            DrawString(FontSize.Font22, Anchor.Middle, 640, 540, medal.LockedDescriptionB);
                        }
                    }
                    else
                        DrawQuad(medal.Position.X + (texture.Width - batchB.MedalIconBack.Width) * 0.5f, medal.Position.Y + (texture.Height - batchB.MedalIconBack.Height) * 0.5f, batchB.MedalIconBack, Color.White);
                    // The icon is drawn after its back plate so it appears on top.
                    DrawQuad(medal.Position.X, medal.Position.Y, texture, Color.White);
                }
                // Display the practice dummy's avatar when the OPO medal is earned.
                if (myAccount.Medals.Contains(MedalName.OPO))
                    DrawAvatar(360, 195, AvatarColor.PracticeDummy, 1);

            }
            else if (myAccountIsDevicePresent)
            {
                // Reached when a storage device is present but UpdateAccount supplied no account.
                DrawString(FontSize.Font30, 640, 360, "no signed in or saved accounts");
            }
            else
            {
                DrawString(FontSize.Font30, 640, 360, "no storage device selected");
            }

            // The back prompt is drawn in every case, including the message states.
            DrawBBack();
        }
        #endregion
    }
}
