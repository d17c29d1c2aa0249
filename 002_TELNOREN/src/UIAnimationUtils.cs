/*
 * Shared UI constants: button sprite names, animation timing values, and bracketed hex color tags
 * placed before label text. It also holds lookups from alliance rank to chat color and from damage
 * type to a class icon sprite name and an XP bonus string identifier.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public static class UIAnimationUtils
{
	public static string SpriteName_ButtonNormal = "button_generic";
	public static string SpriteName_ButtonSelected = "button_generic_selected";
	public static string SpriteName_ButtonHighlight = "button_generic_highlight";
	
	// Animation Speeds
	public const float AnimSpeedImmediate = 0;
	/// <summary>
	/// The timing values go up from the fastest, 0.1, to the slowest, 0.4.
	/// </summary>
	public const float AnimSpeedVeryFast = .1f;
	public const float AnimSpeedFast = .14f;
	public const float AnimSpeedMedium = .18f;
	public const float AnimSpeedSlow = .22f;
	public const float AnimSpeedSuperSlow = .4f;
	
	// P2P Whisper Chat
	public const string AffinityGreen = "[2F8A1E]";
	/// <summary>
	/// These color tags use the same bracketed six-digit hex form as the chat colors further down.
	/// </summary>
	public const string AffinityRed = "[D02A20]";
	public const string AffinityBlue = "[1B3EC1]";
	public const string PositiveGreen = "[00FF00]"; 
	public const string NegativeRed = "[FF0000]"; 
	
	public const float SwipeThreshold = 1f;
	
	/// <summary>
	/// Member reuses ChatDefaultUser, so alliance members get the default chat color. Looking up a
	/// rank missing from the map with the indexer throws KeyNotFoundException.
	/// </summary>
	public static readonly Dictionary<AllianceRank, string> AllianceRankToColor = new Dictionary<AllianceRank, string>()
	{
	 	{ AllianceRank.Member, ChatDefaultUser },
	 	{ AllianceRank.Officer, "[00CCFF]" }, //Light Blue
	 	{ AllianceRank.Leader, "[FFD100]" }, //Gold
	};
	
	/// <summary>
	/// Covers the three damage types; looking up any other type with the indexer throws.
	/// </summary>
	public static readonly Dictionary<BattleManager.DamageType, string> DamageTypeToSprite = new Dictionary<BattleManager.DamageType, string>()
	{
		{ BattleManager.DamageType.DamageTypeA, "heroscreen_class_controller_icon"},
		{ BattleManager.DamageType.DamageTypeB, "heroscreen_class_bruiser_icon"},
		{ BattleManager.DamageType.DamageTypeC, "heroscreen_class_striker_icon"},
	};
	
	/// <summary>
	/// Uses the same three damage type keys as DamageTypeToSprite, so a type found in one map is
	/// also found in the other.
	/// </summary>
	public static readonly Dictionary<BattleManager.DamageType, string> DamageTypeToXPBonusString = new Dictionary<BattleManager.DamageType, string>()
	{
		{ BattleManager.DamageType.DamageTypeA, "xp_damageTypeA_bonus"},
		{ BattleManager.DamageType.DamageTypeB, "xp_damageTypeB_bonus"},
		{ BattleManager.DamageType.DamageTypeC, "xp_damageTypeC_bonus"},
	};
	
	public const string ChatCurrentUser = "[1EFF00]";//Light Green;
	public const string ChatDefaultUser = "[0070DD]";//Light Blue;
	public const string ChatNonMember = "[808080]";//Gray;
	public const string ChatAnnouncement = "[FBB659]";//Gold;
	public const string ChatEnterRoom = "[5AF95A]";//Yellowish Green;
	public const string ChatCharacterPromotion = "[B773FF]";//Light Pruple;
}
