/// <summary>
/// Effect identifiers that FXManager keys its pools by, naming each template after the member's
/// text. cardDeck0 is given 34, the value it already gets after the 34 members before it, and the
/// members after cardDeck9 continue from 44. Adding or removing a member shifts the number of every
/// member after it.
/// </summary>
public enum FX
{
    CatSelector, CollectStarChestStar, DestroyCatnip, GiftTrail, GoldDust, IceSpreadDown, IceSpreadLeft,
    IceSpreadRight, IceSpreadUp, ScorePopup, activeLevel, boosterSelection, bowl, bowlBlue, bowlGreen,
    bowlOrange, bowlPurple, bowlRed, bowlYellow, cannister, cartCollision, cartMove, charm_auto_laser,
    charm_bonus_move, charm_cross_pop, charm_fat_cat, charm_helping_paws, charm_hud_progress_full,
    charm_mini_mouse, charm_paint_over_appear, charm_paint_over_disappear, charm_paint_over_drops,
    charm_paint_over_paint, charm_trail,
    cardDeck0 = 34, cardDeck1, cardDeck2, cardDeck3, cardDeck4, cardDeck5, cardDeck6, cardDeck7, cardDeck8,
    cardDeck9,
    doubleDynamite, doubleYarn, duster_trail, effectBubble, effectCage, endGamePowerup, filmReel, foodContainer,
    foodRemain, fusion_mouse_dynamite, laser_destroy, pettingAnimation, pettingReact, powerupCombine,
    powerupCreation, powerupDynamite, powerupHighlight, powerupMouseH, pumpkinDestroy, scoop_trail, selectLevel,
    spawnLuggage, superKittyTarget, timerBlue, timerGreen, timerOrange, timerPurple, timerRed, timerYellow,
    trailLuggage, yarnballYellow, yarnballRed, yarnballBlue, yarnballGreen, yarnballPurple, yarnballOrange,
    trailYellow, trailRed, trailBlue, trailGreen, trailPurple, trailOrange, laserball_yellow_destroy,
    laserball_red_destroy, laserball_blue_destroy, laserball_green_destroy, laserball_purple_destroy,
    laserball_pink_destroy, AirPlane_Yellow, AirPlane_Red, AirPlane_Blue, AirPlane_Green, AirPlane_Purple,
    AirPlane_Orange
}
