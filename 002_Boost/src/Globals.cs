/*
 * Static state shared across the game: fixed settings, one shared Random, the render batches, the
 * current level and audio, and the storage, controllers, game, interface and session that other
 * code assigns at run time.
 */
using System;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;

namespace Boost
{
    static class Globals
    {
        // Useful
        public const bool DeveloperMode = false;
        public const int AvatarCount = 6;

        public static readonly Vector2 Gravity = new Vector2(0, -4.89f);
        public static readonly string MenuMusic = "menu1";
        public static readonly string GameOverMusic = "menu3";
        public static readonly string CompleteMusic = "menu3";
        /// <summary>
        /// This single Random instance is shared by every caller, so they all draw from one
        /// sequence.
        /// </summary>
        public static Random Random = new Random();

        // Used everywhere
        public static BatchM BatchM;
        public static BatchA BatchA;
        public static BatchB BatchB;
        public static BatchC BatchC;
        public static BatchD BatchD;

        public static Level Level;
        public static AudioService AudioService;

        private static OptionsData defaultOptions = new OptionsData();
        public static OptionsData Options
        {
            // Uses the saved options once storage exists and its data has loaded. Before that it
            // returns the one defaultOptions object made at startup, so options can be read before
            // any save data is present.
            get
            {
                if (Globals.Storage != null && Globals.Storage.StorageData != null)
                    return Globals.Storage.StorageData.Options;
                else
                    return Globals.defaultOptions;
            }
        }

        // Stuff is loaded by the menu
        public static GameStorage Storage;
        /// <summary>
        /// Globals.Storage and the fields after it stay null until something assigns them.
        /// </summary>
        public static Controller[] Controllers;
        public static Controller MainController;
        public static BoostGame Game;
        public static Interface Interface;
        public static GameSession Session;
    }
}
