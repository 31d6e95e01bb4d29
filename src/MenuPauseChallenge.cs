/*
 * Challenge pause variant that stacks its own menu type and labels the title with the challenge's
 * displayed index instead of a level number.
 */
using I2.Loc;

public class MenuPauseChallenge : MenuPause
{
    public ChallengeLevel ChallengeLevel { get; set; }

    public override void OnPause()
    {
        _sfxManager.PlayClick();
        MonoBehaviourSingleton<MenuManager>.Instance.StackMenu<MenuPauseChallenge>();
        m_Level.text = string.Format(ScriptLocalization.ChallengeX, ChallengeLevel.DisplayedIndex);
    }
}
