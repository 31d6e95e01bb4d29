/*
 * Sets the game loop state to Playing when EndAnimGamField runs.
 */
using UnityEngine;

public class GameFieldAnim : MonoBehaviour
{
    #region Custom Methods
    void EndAnimGamField()
    {
        OBTETEC.GameLoop.State = GameState.Playing;
    }
    #endregion
}
