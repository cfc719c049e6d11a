/*
 * Holds each player's results for a game and can copy them. GameResults.Duplicate gives the copy
 * its own list of PlayerResult copies, so entries can be edited apart from the original.
 */
using System.Collections.Generic;

namespace Boost
{
    class PlayerResult
    {
        public Avatar Avatar;
        public Controller Controller;
        public AvatarColor AvatarColor;

        public int Wins;
        public int Deaths;
        public int Gates;
        public bool Completed;

        public string WinString;
        public string LossString;

        public string DescFormat;
        public string DisplayName;
        public string DisplayDesc;

        public PlayerResult Duplicate()
        {
            // MemberwiseClone copies fields one by one, so the clone still refers to the same
            // Avatar and Controller objects.
            return (PlayerResult)MemberwiseClone();
        }
    }

    class GameResults
    {
        public List<PlayerResult> Results;
        public bool LevelComplete;

        public GameResults()
        {
            Results = new List<PlayerResult>();
        }

        public GameResults Duplicate()
        {
            GameResults g = (GameResults)MemberwiseClone();
            // A fresh list is needed because MemberwiseClone copied only the reference to Results.
            g.Results = new List<PlayerResult>();
            foreach (PlayerResult p in Results)
                g.Results.Add(p.Duplicate());
            return g;
        }
    }
}
