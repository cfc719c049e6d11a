/*
 * Pause menu screen. It draws the player's account name, a paused heading and a list of options:
 * resume, an optional buy entry, an optional restart entry and back to main menu. UpdateAccount
 * and Render exchange the name and buy flag under a lock, so Render copies a consistent pair.
 * MenuOptionCount must count the same optional entries Render draws so that selection indices line
 * up.
 */
using System;

namespace Boost
{
	class ScreenGamePaused : Screen
	{
		private bool hasRestart = false;
		private bool canBuy = false;
		private AvatarColor avatarColor;
		
		private object accountLock = new object();
		private string accountName;
		private bool accountCanBuy;
		
		public override bool OverlaysGameplay { get { return true; } }

		public override int MenuOptionCount
		{
			get
			{
				// For example, in trial mode with buying allowed and restart offered, this gives 4
				// options.
				return 2 + (XnaGamerServices.IsTrialMode && canBuy ? 1 : 0) + (hasRestart ? 1 : 0);
			}
		}

		public ScreenGamePaused(bool restart, AvatarColor color)
		{
			hasRestart = restart;
			avatarColor = color;
			accountName = string.Empty;
		}

		public void UpdateAccount(string name, bool cb)
		{
			// A name "Bob" is shown as "( bob )".
			name = string.Format("( {0} )", name.ToLower());
			canBuy = cb;
			lock (accountLock)
			{
				accountName = name;
				accountCanBuy = cb;
			}
		}

		public override object GetMenuToken()
		{
			return this;
		}
		
		public override void Render()
		{
			string acctName; bool acctCanBuy;
			lock (accountLock)
			{
				acctName = accountName;
				acctCanBuy = accountCanBuy;
			}

			DrawController(1f, 630, 320);

			float x = 365;
			DrawString(FontSize.Font36, Anchor.Middle, false, avatarColor.UIColor, x, 150, acctName);
			DrawString(FontSize.Font36, Anchor.Middle, x, 200, "- paused -");

			// Each drawn entry takes the next index, so the highlighted row follows the same order
			// as the option count.
			int index = 0;
			float y = 275;
			
			DrawString(FontSize.Font30, Anchor.Middle, selection == index++, x, y, "resume");
			y += 40;

			if (isTrialMode && acctCanBuy)
			{
				DrawString(FontSize.Font30, Anchor.Middle, selection == index++, x, y, "buy game");
				y += 40;
			}
			if (hasRestart)
			{
				DrawString(FontSize.Font30, Anchor.Middle, selection == index++, x, y, "restart");
				y += 40;
			}
			DrawString(FontSize.Font30, Anchor.Middle, selection == index++, x, y, "back to main menu");
		}
	}
}
