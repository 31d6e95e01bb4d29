public class LevelCondition : Condition
{
    // Bounds on the last unlocked level; 0 leaves that side open.
    public int MinLevel;
    public int MaxLevel;

    public override bool Check()
    {
        int level = GameData.GetLastUnlockedLevelUnclamped();
        return level >= MinLevel && (MaxLevel == 0 || level <= MaxLevel);
    }
}
