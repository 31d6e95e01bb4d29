/*
 * One tutorial step: its action, the tile or boost to tap, and what to highlight, given as tile
 * positions or a boost.
 */
using System.Collections.Generic;

namespace OBTETEC
{
    public class TutorialElement
    {
        public TutorialAction ActionType;
        public TileInfo BlockToTap = new TileInfo();
        public BoostType BoostToTap;
        public HighlightType Highlight;
        public List<TileInfo> BlocksToHighlight = new List<TileInfo>();
        public BoostType BoostToHighlight;
    }
}
