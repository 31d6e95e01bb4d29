/*
 * Every block kind the board knows. Level files are read by Json.NET, which accepts an enum by
 * name or by number, and GameDirector does arithmetic on members, so inserting or reordering
 * members changes what numeric values mean. Implicit values start at Empty = 0.
 */
namespace OBTETEC
{
    public enum BlockType
    {
        Empty, Ghost, Ice, Tin, CardDeck, Luggage, TikkiMask, StarBlock, AirBalloon, Slot, ColorAirBalloon,
        YarnBall, YarnBall_Yellow, YarnBall_Red, YarnBall_Blue, YarnBall_Green, YarnBall_Purple, YarnBall_Orange, DoubleYarnBallInvisibleWall,
        ColorCart,
        /// <summary>
        /// Trench1 is 20 and Trench6 is 27, so the six plain colours take 21 to 26 in order Yellow
        /// to Orange.
        /// </summary>
        Trench1, Yellow, Red, Blue, Green, Purple, Orange, Trench6,
        /// <summary>
        /// Pinned at 33, which leaves 28 to 32 unused; each colour row that follows takes six
        /// values, Yellow 40 to 45 through Orange 70 to 75.
        /// </summary>
        Bowl_None = 33, Bowl, Bowl2, Bowl3, Bowl4, Bowl5, Bowl_None_5,
        Bowl_Yellow, Bowl2_Yellow, Bowl3_Yellow, Bowl4_Yellow, Bowl5_Yellow, Bowl_Yellow_5,
        Bowl_Red, Bowl2_Red, Bowl3_Red, Bowl4_Red, Bowl5_Red, Bowl_Red_5,
        Bowl_Blue, Bowl2_Blue, Bowl3_Blue, Bowl4_Blue, Bowl5_Blue, Bowl_Blue_5,
        Bowl_Green, Bowl2_Green, Bowl3_Green, Bowl4_Green, Bowl5_Green, Bowl_Green_5,
        Bowl_Purple, Bowl2_Purple, Bowl3_Purple, Bowl4_Purple, Bowl5_Purple, Bowl_Purple_5,
        Bowl_Orange, Bowl2_Orange, Bowl3_Orange, Bowl4_Orange, Bowl5_Orange, Bowl_Orange_5,
        PowerupHorizontal, Mouse, MouseVertical, Dynamite, RandomlessStar, RandomlessHeart, StarPower,
        ColorBowl, ColorCannister, ColorAirPlane,
        Alarm_Yellow, Alarm_Red, Alarm_Blue, Alarm_Green, Alarm_Purple, Alarm_Orange,
        Catnip_Level, Catnip, Catnip_Yellow, Catnip_Red, Catnip_Blue, Catnip_Green, Catnip_Purple, Catnip_Orange,
        /// <summary>
        /// Pinned at 101, which leaves 100 unused after Catnip_Orange at 99.
        /// </summary>
        ToyBuuble = 101, Toy1, Toy2, Toy3, Toy4,
        Cannister, Cannister1,
        Cannister_Yellow, Cannister1_Yellow, Cannister_Red, Cannister1_Red, Cannister_Blue, Cannister1_Blue,
        Cannister_Green, Cannister1_Green, Cannister_Purple, Cannister1_Purple, Cannister_Orange, Cannister1_Orange,
        BombColor0, BombColor1, BombColor2, BombColor3, BombColor4, BombColor5,
        Stone1, Stone_Yellow, Stone_Red, Stone_Blue, Stone_Green, Stone_Purple, Stone_Orange, Stone6,
        CartR, CartL,
        CartR_Yellow, CartR_Red, CartR_Blue, CartR_Green, CartR_Purple, CartR_Orange,
        CartL_Yellow, CartL_Red, CartL_Blue, CartL_Green, CartL_Purple, CartL_Orange,
        Slot_Yellow, Slot_Red, Slot_Blue, Slot_Green, Slot_Purple, Slot_Orange,
        AirBalloon_Yellow, AirBalloon_Red, AirBalloon_Blue, AirBalloon_Green, AirBalloon_Purple, AirBalloon_Orange,
        AirPlane_Yellow, AirPlane_Red, AirPlane_Blue, AirPlane_Green, AirPlane_Purple, AirPlane_Orange,
        SurpriseGift_Yellow, SurpriseGift_Red, SurpriseGift_Blue, SurpriseGift_Green, SurpriseGift_Purple, SurpriseGift_Orange,
        /// <summary>
        /// GameDirector indexes the level's BlockGroups by distance from Group1, so these must stay
        /// contiguous and in order; Group3 selects BlockGroups[2].
        /// </summary>
        Group1, Group2, Group3, Group4, Group5, Group6, Group7, Group8, Group9, Group10, Group11,
        /// <summary>
        /// Stays last so its value is one more than every other member.
        /// </summary>
        MAX_COUNT
    }
}
