/*
 * Setting PlayerData stores the entry and writes its rank, name and score straight into the three
 * serialized text labels, so the labels change only when the data is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

// One player's entry in the level leaderboard: rank, name and score.
public class LeadboardObject : MonoBehaviour
{
    [SerializeField] Text m_Position;
    [SerializeField] Text m_Name;
    [SerializeField] Text m_Score;
    LeadboardPlayerData m_PlayerData;

    public LeadboardPlayerData PlayerData
    {
        get { return m_PlayerData; }
        set
        {
            m_PlayerData = value;
            // The label shows one more than the stored position, so position 0 reads as 1.
            m_Position.text = (value.position + 1).ToString();
            m_Name.text = value.Name;
            m_Score.text = value.score.ToString();
        }
    }
}
