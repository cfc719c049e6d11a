/*
 * Static table of achievement medals, each with its layout position, texture path and display
 * texts. Get looks a medal up by enum value. The constructor lowercases the texts and splits each
 * description at a space into two lines of about equal length.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Boost.Engine;

namespace Boost
{
	class Medal
	{
		/// <summary>
		/// Icon size and spacing for the layout. They are set before Medals because static
		/// initialisers run in textual order, and placing Medals above them would lay every medal
		/// out with zeros.
		/// </summary>
		static float w = 64, s = 25;

		public readonly MedalName Name;
		public readonly bool IsMultiplayer;
		public readonly string TexturePath;
		public readonly Vector2 Position;
		public readonly string DisplayName;
		public readonly string LockedDescription;
		public readonly string LockedDescriptionA;
		public readonly string LockedDescriptionB;
		public readonly string Description;
		public readonly string DescriptionA;
		public readonly string DescriptionB;

		public static Medal Get(MedalName name)
		{
			// Indexes by the enum's integer value, so Medals must list the medals in MedalName
			// order. Any mismatch throws KeyNotFoundException.
			Medal m = Medals[(int)name];

			if (m.Name != name)
				throw new KeyNotFoundException();

			return m;
		}

		public Medal(
				MedalName name,
				bool mp,
				string tpath,
				float x,
				float y,
				string dname,
				string lockedd,
				string description
		)
		{
			Name = name;
			IsMultiplayer = mp;
			TexturePath = tpath;
			// Columns are centred on x = 640. Column 0 starts at 640 - 192 - 62.5 = 385.5 and each
			// column adds w + s = 89, so column 5 sits at 830.5. Rows start at 225 and step by 89.
			Position = new Vector2(640 - (3 * w) - (2.5f * s) + (x * w) + (x * s), 225 + y * (w + s));
			DisplayName = dname.ToLower();
			Description = description.ToLower();
			// The split starts at the middle and moves right to the next space. DescriptionA ends
			// before that space and DescriptionB starts after it, so each text needs a space at or
			// after its middle.
			int mid = Description.Length / 2;
			while (mid < Description.Length && Description[mid] != ' ') mid++;
			DescriptionA = Description.Substring(0, mid);
			DescriptionB = Description.Substring(mid + 1);
			LockedDescription = lockedd.ToLower();
			mid = LockedDescription.Length / 2;
			while (mid < LockedDescription.Length && LockedDescription[mid] != ' ') mid++;
			LockedDescriptionA = LockedDescription.Substring(0, mid);
			LockedDescriptionB = LockedDescription.Substring(mid + 1);
		}

		/// <summary>
		/// Each entry's x, y is its column and row. Single-player medals fill row 0 and multiplayer
		/// medals fill row 1, six per row.
		/// </summary>
		public static readonly Medal[] Medals = new Medal[] {
				new Medal(
						MedalName.SpCompletedEasy,
						false,
						"/interface/IconMedal_Completionist-Easy.png",
						0, 0,
						"Completionist (Easy)",
						"Complete the Gauntlet on Easy difficulty.",
						"Congratulations! You finished the Gauntlet on Easy, now see how you can handle Normal."
				),
				new Medal(
						MedalName.SpCompletedNormal,
						false,
						"/interface/IconMedal_Completionist-Normal.png",
						1, 0,
						"Completionist (Normal)",
						"Complete the Gauntlet on Normal difficulty.",
						"Congratulations! You finished the Gauntlet on Normal, now see if you can keep your sanity on Hard."
				),
				new Medal(
						MedalName.SpCompletedHard,
						false,
						"/interface/IconMedal_Completionist-Hard.png",
						2, 0,
						"Completionist (Hard)",
						"Complete the Gauntlet on Hard difficulty.",
						"Congratulations! You finished the Gauntlet on Hard, you are truly a rock star!"
				),
				new Medal(MedalName.SpAllGates,
						false,
						"/interface/IconMedal_Perfectionist.png",
						3, 0,
						"Perfectionist",
						"Singleplayer: Traverse every gate before finishing.",
						"Like butter! Grabbed every gate and finished the Gauntlet."
				),
				new Medal(
						MedalName.SpNoBoosting,
						false,
						"/interface/IconMedal_Conservationist.png",
						4, 0,
						"Conservationist",
						"Singleplayer: Avoid boosting during a run.",
						"Kudos! You are at one with nature and do not feel the need to burn unecessary fuel."
				),
				new Medal(
						MedalName.SpPerfect,
						false,
						"/interface/IconMedal_OverCompensationist.png",
						5, 0,
						"Over Compensationist?",
						"Singleplayer: Traverse every gate, don't boost, and finish with full health.",
						"Even we can't do this! You maintained full health without boosting, grabbed every gate, and finished the Gauntlet."
				),
				new Medal(
						MedalName.MpWonGame,
						true,
						"/interface/IconMedal_GettingYourFeetWet.png",
						0, 1,
						"Getting Your Feet Wet",
						"Win a multiplayer competition.",
						"Rock on, you won your first competition!"
				),
				new Medal(
						MedalName.MpUsedAllWeapons,
						true,
						"/interface/IconMedal_Bully.png",
						1, 1,
						"Bully",
						"Use each and every one of the power attacks on the same opponent.",
						"Easy champ, you hit your opponent with every single power attack."
				),
				new Medal(
						MedalName.MpAllCheckpoints,
						true,
						"/interface/IconMedal_EveryCheckPointCheck.png",
						2, 1,
						"Every check point?... Check!",
						"Multiplayer: Win all checkpoints.",
						"Leader of the pack! You grabbed those check points like it was your job!"
				),
				new Medal(
						MedalName.MpAllHealthPacks,
						true,
						"/interface/IconMedal_AnAppleADay.png",
						3, 1,
						"An Apple a Day...",
						"Multiplayer: Collect every health power up.",
						"You just cleaned out the Pharmacy! Grabbed every health power up."
				),
				new Medal(
						MedalName.MpAttackedEveryone,
						true,
						"/interface/IconMedal_BillyNoMates.png",
						4, 1,
						"Billy No Mates",
						"Hit each opponent with a power attack in a 4 player game.",
						"Like Billy, you're not here to make friends.  You hit all 3 opponents with a power attack."
				),
				new Medal(
						MedalName.MpPerfect,
						true,
						"/interface/IconMedal_Holy.png",
						5, 1,
						"Holy ----!",
						"Multiplayer: Win all checkpoints without dying and with full health.",
						"Grabbed every checkpoint, didn't die, and won with full health! You're a true OTO-bot!"
				)
		};
	}
}
