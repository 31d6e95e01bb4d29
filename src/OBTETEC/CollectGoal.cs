/*
 * Goals a level can ask the player to collect, used as keys of LevelData.CollectGoals. None is -1,
 * so Yellow to Orange take 0 to 5. Blocks pass member names such as "Luggage" and
 * "ColorSlotMachine" to GoalNamed.
 */
namespace OBTETEC
{
    public enum CollectGoal
    {
        None = -1,
        Yellow, Red, Blue, Green, Purple, Orange,
        Bubble, Ice, Catnip, Tin, YarnBall, Bowl, Cannister, CardDeck,
        Catnip_Yellow, Catnip_Red, Catnip_Blue, Catnip_Green, Catnip_Purple, Catnip_Orange,
        Cannister_Yellow, Cannister_Red, Cannister_Blue, Cannister_Green, Cannister_Purple, Cannister_Orange,
        Cart, ColorBowl, ColorCannister, ColorCart, ColorAirBalloon, ColorAirPlane,
        Bowl_Yellow, Bowl_Red, Bowl_Blue, Bowl_Green, Bowl_Purple, Bowl_Orange,
        AirBalloon_Yellow, AirBalloon_Red, AirBalloon_Blue, AirBalloon_Green, AirBalloon_Purple, AirBalloon_Orange,
        SlotMachine, ColorSlotMachine,
        /// <summary>
        /// 46 is the value this member would get anyway; inserting a member above it makes two
        /// members share a number instead of shifting the rest.
        /// </summary>
        SlotMachine_Yellow = 46, SlotMachine_Red, SlotMachine_Blue, SlotMachine_Green, SlotMachine_Purple, SlotMachine_Orange,
        AirPlane_Yellow, AirPlane_Red, AirPlane_Blue, AirPlane_Green, AirPlane_Purple, AirPlane_Orange,
        AirBalloon, Luggage, StarBlock,
        /// <summary>
        /// 61 equals the implicit value too, so the same rule holds for members added above it.
        /// </summary>
        Cart_Yellow = 61, Cart_Red, Cart_Blue, Cart_Green, Cart_Purple, Cart_Orange,
        SurpriseGift_Yellow, SurpriseGift_Red, SurpriseGift_Blue, SurpriseGift_Green, SurpriseGift_Purple, SurpriseGift_Orange,
        SurpriseGift, TikkiMask, Cage, Pumpkin
    }
}
