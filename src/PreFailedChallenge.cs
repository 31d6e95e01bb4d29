/*
 * Challenge variant of PreFailed that queues its own menu type on pre-loss.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreFailedChallenge : PreFailed
{
    public override void OnPreLose()
    {
        MonoBehaviourSingleton<MenuManager>.Instance.QueueMenu<PreFailedChallenge>();
    }
}
