/// <summary>
/// Sound effects. Each name is its clip's file under Resources SFX, and PlayStar builds star1 to
/// star3 from names.
/// </summary>
public enum SFX
{
    select, deselect, invalidTap, tapToDestroy, click, mouse, doubleMouse, dynamite, yarnBall, yarnSpin, combine,
    laser, duster, scoop, bubble, cage, bigLayer, catnip, foodBowl, foodTin, nice, awesome, wonderful,
    goalCompleteOne, goalCompleteAll, victory, gameCompleteSFX, levelUnlock, star1, star2, star3, shootPowerup,
    placePowerup, toyCollect, menuOpen, menuClose, wheelTick, gameBoardSlideIn, purringLoop, yawn1
}
