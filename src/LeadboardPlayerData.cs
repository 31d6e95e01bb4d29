/// <summary>
/// One leaderboard row: player id, name, score and zero-based rank position.
/// </summary>
public class LeadboardPlayerData
{
    public string userID;
    public string Name;
    public int score;
    public int position;
}
