/*
 * Previews which power-up each same-colour group on the board would create, by marking blocks with
 * a potential booster and refreshing their sprites. GetColorMatches splits the board spaces into
 * groups of connected matching blocks. CheckComboBooster assigns a booster by group size and keeps
 * the static potentialComboBlock list, so that blocks which leave every group get their preview
 * cleared.
 */
using System.Collections.Generic;
using System.Linq;
using OBTETEC;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ComboManager
{
    public static void CheckComboBooster()
    {
        // No previews are updated while pre-win animations play.
        if (GameLoop.State == GameState.PreWinAnimations) return;
        MonoBehaviourSingleton<FXDatabase>.Instance.HighlightPowerupFusions(LevelManager.Instance.Board);
        List<List<BlockSpace>> allMatches = GetColorMatches();
        foreach (List<BlockSpace> matches in allMatches)
        {
            PowerupType powerupType;
            // Group size picks the booster: under 5 gives none, 5–6 Mouse, 7–8 Dynamite, and 9 or
            // more YarnBall. For example, every block in a group of 7 shows Dynamite.
            if (matches.Count < 5)
                powerupType = PowerupType.None;
            else if (matches.Count < 7)
                powerupType = PowerupType.Mouse;
            else if (matches.Count < 9)
                powerupType = PowerupType.Dynamite;
            else
                powerupType = PowerupType.YarnBall;
            foreach (BlockSpace match in matches)
            {
                // Only blocks whose preview changes get a sprite refresh and a list update.
                if (match.Content.PotentialBooster != powerupType)
                {
                    match.Content.PotentialBooster = powerupType;
                    match.Content.RefreshSprite();
                    if (potentialComboBlock == null) potentialComboBlock = new List<Block>();
                    if (powerupType == PowerupType.None)
                        potentialComboBlock.Remove(match.Content);
                    else if (!potentialComboBlock.Contains(match.Content))
                        potentialComboBlock.Add(match.Content);
                }
            }
        }
        // Null entries are dropped first. Tracked blocks that are no longer in any group are then
        // reset to None, refreshed and untracked.
        potentialComboBlock.RemoveAll(T => T == null);
        List<Block> forToRemove = potentialComboBlock.ToList();
        foreach (List<BlockSpace> matches in allMatches)
        {
            foreach (BlockSpace match in matches)
            {
                forToRemove.Remove(match.Content);
            }
        }
        foreach (Block toRemove in forToRemove)
        {
            toRemove.PotentialBooster = PowerupType.None;
            toRemove.RefreshSprite();
            potentialComboBlock.Remove(toRemove);
        }
    }

    public static List<Block> potentialComboBlock = new List<Block>();

    public static List<List<BlockSpace>> GetColorMatches()
    {
        List<List<BlockSpace>> colorMatches = new List<List<BlockSpace>>();
        // Spaces are taken from the end of the list. Each one either starts a group, whose spaces
        // are all removed so none is grouped twice, or is dropped alone. Small groups are kept
        // too, and CheckComboBooster maps them to None.
        List<BlockSpace> toLookOn = LevelManager.Instance.Board.AllSpaces;
        while (toLookOn.Count > 0)
        {
            List<BlockSpace> matches = new List<BlockSpace>();
            if (toLookOn[toLookOn.Count - 1].Content != null &&
                toLookOn[toLookOn.Count - 1].Content.CanBeMatchedWithSameColor() &&
                toLookOn[toLookOn.Count - 1].FindInNeighboors(ref matches,
                    T => T.ContentIsMatchingGoal(toLookOn[toLookOn.Count - 1].Content.AsGoal()) && T.Content.CanBeMatchedWithSameColor()))
            {
                toLookOn.RemoveAll(T => matches.Contains(T));
                colorMatches.Add(matches);
            }
            else
            {
                toLookOn.RemoveAt(toLookOn.Count - 1);
                continue;
            }
        }
        return colorMatches;
    }
}
