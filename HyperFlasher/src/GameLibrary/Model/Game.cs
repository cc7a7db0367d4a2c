/*
 * A game record stored in the library JSON, with lists of related ids. Label ids are kept in two
 * lists. The current build type decides which list AddLabelId fills and GetLabelIds returns, while
 * both share one DefaultLabelId.
 */
using System.Collections.Generic;
using HyperFlasher.Common.Util;
using HyperFlasher.Common.Constants;

namespace HyperFlasher.GameLibrary.Model
{
    public class Game : IdItem
    {
        public string Name { get; set; }
        public string Serial { get; set; }
        public string Description { get; set; }
        public List<string> CreatorIds { get; set; }
        public List<string> LabelIds { get; set; }
        public List<string> BwrLabelIds { get; set; }
        public string DefaultLabelId { get; set; }
        public List<string> IconIds { get; set; }
        public string DefaultIconId { get; set; }
        public string RecommendedPadMethod { get; set; }

        /// <summary>
        /// The lists start empty, so new games serialize as empty arrays and callers can add to
        /// them without null checks.
        /// </summary>
        public Game()
        {
            CreatorIds = new List<string>();
            LabelIds = new List<string>();
            BwrLabelIds = new List<string>();
            IconIds = new List<string>();
        }

        public void AddLabelId(string id)
        {
            if (BuildTypeUtil.GetCurrentBuildType() == BuildType.BlackWhiteRed)
            {
                BwrLabelIds.Add(id);
            }
            else
            {
                LabelIds.Add(id);
            }
        }

        public List<string> GetLabelIds()
        {
            // Returns the stored list itself, so changes made to it alter the game.
            if (BuildTypeUtil.GetCurrentBuildType() == BuildType.BlackWhiteRed)
            {
                return BwrLabelIds;
            }

            return LabelIds;
        }
    }
}
