/*
 * Gives a UI element one inspector-chosen click sound from a fixed list of named cues; the list
 * includes None, and Default is the first member, so it is the zero value a new field starts with.
 */
using UnityEngine;

public class UIButtonSound : MonoBehaviour
{
    public enum Sound 
    {
        Default,
        Forward,
        Backwards,
        ClickPositive,
        Error,
        OutOfEnergy,
        BattleConfirm,
        CollectAchievement,
        ConfirmPurchase,
        FalseTap,
        Select,
        CardTap,
        None,
        LoginBonus,
        GachaOpen,
        CharacterLevelUp,
        GearLevelUp,
        Purchase,
        GearRankUp,
        HeroicRankUp,
        Star,
        SpeedForce,
        DailyDrip,
        Dungeon,
        Campaign,
        Teleporter,
        RoomUnlock,
		CharacterUnlock,
		RankUp,
		Decline,
		Insufficient,
		OutOfCoins
    };
    
    public Sound ClickSound;
}
