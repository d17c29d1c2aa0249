/*
 * Holds the data definition of one combat move: its abilities, modifiers, requirements, upgrade
 * tiers, cooldowns, display strings and lifecycle, with attributes that tie each field to a JSON
 * key and an editor field. Setup has to run before Load, because Load clears lists that Setup
 * creates, and Teardown drops those references again. Load fills every field from JSON and, when
 * status effect details are supplied, can fill an empty name or an empty passive icon from the
 * first ability's details entry. Validate gathers bullet-point error lines and IsValid reduces
 * them to a bool. GetName and GetDescription pick upgrade text by a character's upgrade levels,
 * while IsLockedByRank and IsLeaderMove scan the requirements.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class MoveModel
{
    public MoveModel()
    {
    }

    /// <summary>
    /// Starts as None, and Load also passes None as the fallback when reading this key, so a move
    /// without a tag keeps None.
    /// </summary>
    [Json.Parsable("StatusEffectTag")]
    [CombatAbilityToolEditableField("Status Effect Tag")]
    protected CombatAbility.StatusEffectTagType _tag = CombatAbility.StatusEffectTagType.None;

    /// <summary>
    /// IsPassive treats every value except None as passive, which also decides whether Load may
    /// fill an empty icon from the status effect details.
    /// </summary>
    public enum PassiveMoveType
    {
        None,
        Self,
        Team,
        Enemy,
        All
    }

    [Json.Parsable("Abilities")]
    private List<CombatAbility> _abilities;

    [Json.Parsable("Modifiers")]
    private List<Modifier> _modifiers;

    [Json.Parsable("Requirements")]
    private List<Requirement> _requirements;

    [Json.Parsable("Id")]
    [CombatAbilityToolEditableField("Id")]
    private string _id;

    public List<CombatAbility> Abilities
    {
        get { return _abilities; }
        set { _abilities = value; }
    }

    public List<Modifier> Modifiers
    {
        get { return _modifiers; }
        set { _modifiers = value; }
    }

    public List<Requirement> Requirements
    {
        get { return _requirements; }
        set { _requirements = value; }
    }

    public string Id
    {
        get { return _id; }
        set { _id = value; }
    }

    [CombatAbilityToolProtoIDField("Synergy")]
    [Json.Parsable("Synergy")]
    [CombatAbilityToolEditableField("Synergy")]
    private string _synergy;

    public string Synergy
    {
        get { return _synergy; }
        set { _synergy = value; }
    }

    [Json.Parsable("AbilityType")]
    [CombatAbilityToolEditableField("Ability Type")]
    private CombatAbility.AbilityMoveType _abilityType;

    public CombatAbility.AbilityMoveType AbilityType
    {
        get { return _abilityType; }
        set { _abilityType = value; }
    }

    [Json.Parsable("ExecutionType")]
    [CombatAbilityToolEditableField("Execution Type")]
    private MoveExecutionType _executionType;

    public MoveExecutionType ExecutionType
    {
        get { return _executionType; }
        set { _executionType = value; }
    }

    [Json.Parsable("InstigatorType")]
    [CombatAbilityToolEditableField("Instigator Type")]
    private MoveInstigatorType _instigatorType;

    public MoveInstigatorType InstigatorType
    {
        get { return _instigatorType; }
        set { _instigatorType = value; }
    }

    public CombatAbility.StatusEffectTagType StatusEffectTag
    {
        get { return _tag; }
        set { _tag = value; }
    }

    [Json.Parsable("PassiveType")]
    [CombatAbilityToolEditableField("Passive Type")]
    private PassiveMoveType _passiveType;

    public PassiveMoveType PassiveType
    {
        get { return _passiveType; }
        set { _passiveType = value; }
    }

    [Json.Parsable("DisplayStatusEffectIcon")]
    [CombatAbilityToolEditableField("Display Status Effect Icon")]
    private bool _displayStatusEffectIcon;

    public bool DisplayStatusEffectIcon
    {
        get { return _displayStatusEffectIcon; }
        set { _displayStatusEffectIcon = value; }
    }

    [Json.Parsable("Cooldown")]
    [CombatAbilityToolEditableField("Cooldown")]
    private int _cooldown;

    public int Cooldown
    {
        get { return _cooldown; }
        set { _cooldown = value; }
    }

    [Json.Parsable("InitialCooldown")]
    [CombatAbilityToolEditableField("Initial Cooldown")]
    private int _initialCooldown;

    public int InitialCooldown
    {
        get { return _initialCooldown; }
        set { _initialCooldown = value; }
    }

    [Json.Parsable("Lifecycle")]
    private Lifecycle _lifecycle;

    public Lifecycle LifeCycle
    {
        get { return _lifecycle; }
        set { _lifecycle = value; }
    }

    [Json.Parsable("AIAbilityId")]
    [CombatAbilityToolEditableField("AI Ability Id")]
    [CombatAbilityToolProtoIDField("AIAbility")]
    private string _aiAbilityId;

    public string AIAbilityId
    {
        get { return _aiAbilityId; }
        set { _aiAbilityId = value; }
    }

    [Json.Parsable("AbilityOrder")]
    [CombatAbilityToolEditableField("Ability Order")]
    private int _abilityOrder;

    public int AbilityOrder
    {
        get { return _abilityOrder; }
        set { _abilityOrder = value; }
    }

    [Json.Parsable("ChoreographyId")]
    [CombatAbilityToolEditableField("Choreography Id")]
    [CombatAbilityToolUnityAssetField(typeof(ScriptableObject), new string[] { "Assets/Prefabs/CombatChoreography" }, null)]
    private string _choreographyId;

    public string ChoreographyId
    {
        get { return _choreographyId; }
        set { _choreographyId = value; }
    }

    [Json.Parsable("ShowInAbilitySelectList")]
    [CombatAbilityToolEditableField("Show In Ability Select List")]
    private bool _showInAbilitySelectList;

    public bool ShowInAbilitySelectList
    {
        get { return _showInAbilitySelectList; }
        set { _showInAbilitySelectList = value; }
    }

    [Json.Parsable("Icon")]
    [CombatAbilityToolEditableField("Icon")]
    [CombatAbilityToolUnityAssetField(typeof(Texture2D), new string[] { "Assets/Art/UI/CharacterTextures", "Assets/Art/UI/Textures/StatusEffects" }, "heroic_ combathud_ icon_")]
    private string _icon;

    public string Icon
    {
        get { return _icon; }
        set { _icon = value; }
    }

    [Json.Parsable("Name")]
    [CombatAbilityToolEditableField("Name")]
    [CombatAbilityToolLocalizationField]
    [CombatAbilityToolDefaultToMoveId("tf_<MoveId>_name")]
    private string _name;

    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    [Json.Parsable("Description")]
    [CombatAbilityToolEditableField("Description")]
    [CombatAbilityToolLocalizationField]
    [CombatAbilityToolDefaultToMoveId("tf_<MoveId>_desc")]
    private string _description;

    public string Description
    {
        get { return _description; }
        set { _description = value; }
    }

    [Json.Parsable("CommonUpgrades")]
    [CombatAbilityToolEditableField("Common Upgrades", "Common Upgrade")]
    private List<MoveUpgrade> _commonUpgrades;

    public List<MoveUpgrade> CommonUpgrades
    {
        get { return _commonUpgrades; }
        set { _commonUpgrades = value; }
    }

    [Json.Parsable("AscensionUpgrades")]
    [CombatAbilityToolEditableField("Ascension Upgrades", "Ascension Upgrade")]
    private List<MoveUpgrade> _ascensionUpgrades;

    public List<MoveUpgrade> AscensionUpgrades
    {
        get { return _ascensionUpgrades; }
        set { _ascensionUpgrades = value; }
    }

    /// <summary>
    /// True only for the Basic, Heavy and Super ability types; every other AbilityMoveType counts
    /// as non-standard.
    /// </summary>
    public bool IsStandardMoveType
    {
        get
        {
            return AbilityType == CombatAbility.AbilityMoveType.Basic ||
                   AbilityType == CombatAbility.AbilityMoveType.Heavy ||
                   AbilityType == CombatAbility.AbilityMoveType.Super;
        }
    }

    /// <summary>
    /// Sets the strings to empty and creates empty lists, and builds a lifecycle from null JSON.
    /// Load, Validate and the getters that index the lists use these lists without null checks, so
    /// call this first.
    /// </summary>
    public void Setup()
    {
        _icon = string.Empty;
        _name = string.Empty;
        _description = string.Empty;

        _abilities = new List<CombatAbility>();
        _modifiers = new List<Modifier>();
        _requirements = new List<Requirement>();
        _commonUpgrades = new List<MoveUpgrade>();
        _ascensionUpgrades = new List<MoveUpgrade>();

        _lifecycle = LifecycleFactory.Load(null);
    }

    /// <summary>
    /// Clears the lists first and then overwrites every scalar field from the JSON, so no value
    /// from an earlier load survives. Array elements are added in JSON order, so element i of
    /// CommonUpgrades or AscensionUpgrades is the upgrade for level i + 1 as used by GetName and
    /// GetDescription.
    /// </summary>
    public void Load(Json.Value json, StatusEffectDetailsData statusEffectsDetails)
    {
        _abilities.Clear();
        _modifiers.Clear();
        _requirements.Clear();
        _commonUpgrades.Clear();
        _ascensionUpgrades.Clear();

        _id = json["Id"].AsString;
        _synergy = json["Synergy"].AsString;
        _abilityType = Json.Converter.AsEnum<CombatAbility.AbilityMoveType>(json["AbilityType"]);
        _executionType = Json.Converter.AsEnum<MoveExecutionType>(json["ExecutionType"]);
        _instigatorType = Json.Converter.AsEnum<MoveInstigatorType>(json["InstigatorType"]);
        // The status effect tag is the only enum here that is read with an explicit fallback
        // value.
        _tag = Json.Converter.AsEnum<CombatAbility.StatusEffectTagType>(json["StatusEffectTag"],
            CombatAbility.StatusEffectTagType.None);
        _passiveType = Json.Converter.AsEnum<PassiveMoveType>(json["PassiveType"]);
        _displayStatusEffectIcon = json["DisplayStatusEffectIcon"].AsBoolean;
        _cooldown = json["Cooldown"].AsInt;
        _initialCooldown = json["InitialCooldown"].AsInt;
        _aiAbilityId = json["AIAbilityId"].AsString;
        _abilityOrder = json["AbilityOrder"].AsInt;
        _choreographyId = json["ChoreographyId"].AsString;
        _showInAbilitySelectList = json["ShowInAbilitySelectList"].AsBoolean;
        _icon = json["Icon"].AsString;
        _name = json["Name"].AsString;
        _description = json["Description"].AsString;

        // Abilities are loaded with the status effect details, and modifiers are loaded with a
        // null second argument.
        json["Abilities"].ForeachArray((i, v) =>
        {
            CombatAbility ability = AbilityFactory.LoadAbility(v, statusEffectsDetails);
            _abilities.Add(ability);
        });

        json["Modifiers"].ForeachArray((i, v) =>
        {
            Modifier modifier = ModifierFactory.LoadModifier(v, null);
            _modifiers.Add(modifier);
        });

        json["Requirements"].ForeachArray((i, v) =>
        {
            Requirement requirement = RequirementFactory.LoadRequirement(v);
            _requirements.Add(requirement);
        });

        // Common and ascension upgrades are both parsed by MoveUpgrade.FromJson; only the list
        // they go into differs.
        json["CommonUpgrades"].ForeachArray((i, v) =>
        {
            MoveUpgrade moveUpgrade = MoveUpgrade.FromJson(v);
            _commonUpgrades.Add(moveUpgrade);
        });

        json["AscensionUpgrades"].ForeachArray((i, v) =>
        {
            MoveUpgrade moveUpgrade = MoveUpgrade.FromJson(v);
            _ascensionUpgrades.Add(moveUpgrade);
        });

        // The fallback runs only when details data is passed. With null, an empty name stays empty
        // and Validate later reports it.
        if (statusEffectsDetails != null)
        {
            // This block is entered when the name is empty, or for a passive move with an empty
            // icon. It reads the first ability, so such a move with no abilities throws here.
            if (string.IsNullOrEmpty(_name) || (IsPassive() && string.IsNullOrEmpty(Icon)))
            {
                // Only the first ability's type, subtype and value select the details entry; any
                // later abilities play no part in it.
                string type = _abilities[0].Type;
                string subType = _abilities[0].GetSubType();
                float value = _abilities[0].GetValue();

                StatusEffectDetailsData.StatusEffectDetailsEntry data =
                    statusEffectsDetails.GetStatusEffectDetails(type, subType, value);

                //target name just uses the default name
                if (string.IsNullOrEmpty(_name))
                {
                    _name = data.Description;
                }

                //target icon just uses the default icon
                if (IsPassive() && string.IsNullOrEmpty(_icon))
                {
                    _icon = data.Icon;
                }
            }
        }

        // Loaded last, after the name and icon fallbacks, and it replaces the lifecycle that Setup
        // created.
        _lifecycle = LifecycleFactory.Load(json["Lifecycle"]);
    }

    /// <summary>
    /// Only sets the list and lifecycle references to null. Any later Load, Validate or getter that
    /// touches them needs Setup to run again first.
    /// </summary>
    public void Teardown()
    {
        _abilities = null;
        _modifiers = null;
        _requirements = null;
        _commonUpgrades = null;
        _ascensionUpgrades = null;
        _lifecycle = null;
    }

    /// <summary>
    /// Returns an empty string when the move is valid, and otherwise one bullet line per problem.
    /// With validateChildren, each child is validated recursively, but each category adds at most
    /// one line however many children fail. The Id, Name and Description checks and the upgrade
    /// checks run whether or not validateChildren is set.
    /// </summary>
    public string Validate(bool validateChildren)
    {
        StringBuilder error = new StringBuilder();

        if (validateChildren)
        {
            if (_requirements.Exists(requirement => !string.IsNullOrEmpty(requirement.Validate(true))))
            {
                error.AppendLine("• A child Requirement is not valid.");
            }

            if (_modifiers.Exists(modifier => !string.IsNullOrEmpty(modifier.Validate(true))))
            {
                error.AppendLine("• A child Modifier is not valid.");
            }

            if (_abilities.Exists(ability => !string.IsNullOrEmpty(ability.Validate(true))))
            {
                error.AppendLine("• A child Ability is not valid.");
            }

            if (!_lifecycle.IsValid())
            {
                error.AppendLine("• The Lifecycle component is not valid.");
            }
        }

        if (string.IsNullOrEmpty(_id))
        {
            error.AppendLine("• The Move Id field cannot be empty.");
        }

        if (string.IsNullOrEmpty(_name))
        {
            error.AppendLine("• The Move Name field cannot be empty.");
        }

        if (string.IsNullOrEmpty(_description))
        {
            error.AppendLine("• The Move Description field cannot be empty.");
        }

        // Common upgrades are checked before ascension upgrades, so their messages come first in
        // the result.
        ValidateUpgrades(error, _commonUpgrades, false);
        ValidateUpgrades(error, _ascensionUpgrades, true);

        return error.ToString();
    }

    /// <summary>
    /// Adds one line for each failing field of each upgrade, labelled with the list name and a
    /// 1-based level; for example, an empty MoveName on the third ascension upgrade gives "...in
    /// Ascension Upgrade 3.".
    /// </summary>
    private void ValidateUpgrades(StringBuilder error, List<MoveUpgrade> upgrades, bool isAscensionUpgrade)
    {
        string location = isAscensionUpgrade ? "Ascension Upgrade " : "Common Upgrade ";

        for (int i = 0; i < upgrades.Count; ++i)
        {
            //Append 1 since lists are zero based but they are normally read as level one.
            string level = (i + 1) + ".";
            MoveUpgrade upgrade = upgrades[i];

            if (string.IsNullOrEmpty(upgrade.MoveName))
            {
                error.AppendLine("• The Move Name field cannot be empty in " + location + level);
            }

            if (string.IsNullOrEmpty(upgrade.MoveDescription))
            {
                error.AppendLine("• The Move Description field cannot be empty in " + location + level);
            }

            if (string.IsNullOrEmpty(upgrade.UpgradeDescription))
            {
                error.AppendLine("• The Upgrade Description field cannot be empty in " + location + level);
            }

            // The level, gear and rank requirements and the ascended points cost may be zero; only
            // negative values are reported.
            if (upgrade.LevelReq < 0)
            {
                error.AppendLine("• The Level Req field must be greater or equal than zero in " + location + level);
            }

            if (upgrade.GearReq < 0)
            {
                error.AppendLine("• The Gear Req field must be greater or equal than zero in " + location + level);
            }

            if (upgrade.RankReq < 0)
            {
                error.AppendLine("• The Rank Req field must be greater or equal than zero in " + location + level);
            }

            if (upgrade.AscendedPointsCost < 0)
            {
                error.AppendLine("• The Ascended Points Cost field must be greater or equal than zero in " + location +
                                 level);
            }

            // Currency cost Ids are also checked against the known currencies, while material cost
            // Ids are only checked for being empty.
            ValidateCosts(error, upgrade.CurrencyCosts, location, level, true);
            ValidateCosts(error, upgrade.MaterialCosts, location, level, false);
        }
    }

    /// <summary>
    /// Builds each message label from its parts; the second material cost of common upgrade 1 reads
    /// "Common Upgrade 1. Material Cost 2.".
    /// </summary>
    private void ValidateCosts(StringBuilder error, List<MoveUpgradeCost> costs,
        string location, string level, bool isCurrency)
    {
        // Copies Currency.AllCurrencies only for currency costs. The list is read only when
        // isCurrency is true, so the null used for material costs is never dereferenced.
        List<string> validCurrencies = isCurrency ? new List<string>(Currency.AllCurrencies) : null;
        string currencyType = isCurrency ? " Currency Cost " : " Material Cost ";

        for (int i = 0; i < costs.Count; ++i)
        {
            MoveUpgradeCost cost = costs[i];
            string costLevel = (i + 1) + ".";

            // The two Id checks exclude each other, so an empty currency Id gets only the "cannot
            // be empty" message and not the invalid-currency one.
            if (string.IsNullOrEmpty(cost.Id))
            {
                error.AppendLine("• The Id field cannot be empty in " + location + level + currencyType + costLevel);
            }
            else if (isCurrency && !validCurrencies.Contains(cost.Id))
            {
                error.AppendLine("• The Id specified is not a valid currency in " + location + level + currencyType +
                                 costLevel);
            }

            // Amount must be strictly positive, whereas the upgrade requirement fields accept
            // zero.
            if (cost.Amount <= 0)
            {
                error.AppendLine("• The Amount field must be greater than zero in " + location + level + currencyType +
                                 costLevel);
            }

        }
    }

    /// <summary>
    /// Concatenates each ability's own type list in ability order, so duplicate types across
    /// abilities are kept.
    /// </summary>
    public List<string> GetAbilityTypes()
    {
        List<string> abilityTypes = new List<string>();

        for (int abilityIttr = 0; abilityIttr < Abilities.Count; ++abilityIttr)
        {
            CombatAbility ability = Abilities[abilityIttr];
            abilityTypes.AddRange(ability.GetAbilityTypes());
        }

        return abilityTypes;
    }

    /// <summary>
    /// Returns Name unless the first upgrade entry whose MoveId matches this Id has CommonLevel
    /// above 0; then it returns CommonUpgrades[CommonLevel - 1].MoveName. For example, CommonLevel
    /// 2 reads CommonUpgrades[1]. A level beyond the list's count throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public string GetName(List<CharacterInstance.MoveUpgradeInfo> characterMoveUpgrades)
    {
        string moveName = Name;

        if (characterMoveUpgrades != null)
        {
            CharacterInstance.MoveUpgradeInfo upgradeInfo = characterMoveUpgrades.Find(i => i.MoveId == Id);

            if (upgradeInfo != null)
            {
                int commonMoveLevel = upgradeInfo.CommonLevel;

                if (commonMoveLevel > 0)
                {
                    int commonUpgradeIndex = commonMoveLevel - 1;
                    MoveUpgrade commonUpgrade = CommonUpgrades[commonUpgradeIndex];
                    moveName = commonUpgrade.MoveName;
                }
            }
        }

        return moveName;
    }

    /// <summary>
    /// The common level replaces the base description, and the ascension level appends its own
    /// description on a new line. CommonLevel 1 with AscensionLevel 2 gives
    /// CommonUpgrades[0].MoveDescription + "\n" + AscensionUpgrades[1].MoveDescription, and
    /// ascension alone appends to Description.
    /// </summary>
    public string GetDescription(List<CharacterInstance.MoveUpgradeInfo> characterMoveUpgrades)
    {
        string moveDesc = Description;

        if (characterMoveUpgrades != null)
        {
            CharacterInstance.MoveUpgradeInfo upgradeInfo = characterMoveUpgrades.Find(i => i.MoveId == Id);

            if (upgradeInfo != null)
            {
                int ascensionMoveLevel = upgradeInfo.AscensionLevel;
                int commonMoveLevel = upgradeInfo.CommonLevel;

                if (commonMoveLevel > 0)
                {
                    int commonUpgradeIndex = commonMoveLevel - 1;
                    MoveUpgrade commonUpgrade = CommonUpgrades[commonUpgradeIndex];
                    moveDesc = commonUpgrade.MoveDescription;
                }

                if (ascensionMoveLevel > 0)
                {
                    int ascensionUpgradeIndex = ascensionMoveLevel - 1;
                    MoveUpgrade ascensionUpgrade = AscensionUpgrades[ascensionUpgradeIndex];
                    moveDesc += "\n" + ascensionUpgrade.MoveDescription;
                }
            }
        }

        return moveDesc;
    }

    /// <summary>
    /// Runs the full Validate and is true only when it produced no text.
    /// </summary>
    public bool IsValid(bool validateChildren)
    {
        string error = Validate(validateChildren);
        return string.IsNullOrEmpty(error);
    }

    /// <summary>
    /// Considers only RankRequirement entries and stops at the first one whose condition fails for
    /// the given rank. A move with no rank requirements is never locked. Each check passes rank
    /// first, then the requirement's Rank and ConditionalType, to Helpers.CheckConditionalValue.
    /// </summary>
    public bool IsLockedByRank(int rank)
    {
        bool locked = false;

        List<Requirement> requirements = _requirements;
        for (int requirementIttr = 0, requirementCount = requirements.Count;
            requirementIttr < requirementCount && !locked;
            ++requirementIttr)
        {
            RankRequirement rankReq = requirements[requirementIttr] as RankRequirement;
            if (rankReq != null)
            {
                locked = !Helpers.CheckConditionalValue(rank, rankReq.Rank, rankReq.ConditionalType);
            }
        }

        return locked;
    }

    public bool IsPassive()
    {
        return PassiveType != PassiveMoveType.None;
    }

    /// <summary>
    /// True as soon as a RoleRequirement asks for the TeamLeader role, and the loop stops there.
    /// Role requirements for other roles, and all other requirement types, leave it false.
    /// </summary>
    public bool IsLeaderMove()
    {
        bool isLeaderMove = false;

        for (int i = 0; i < _requirements.Count && !isLeaderMove; i++)
        {
            Requirement req = _requirements[i];
            RoleRequirement roleReq = req as RoleRequirement;
            isLeaderMove = roleReq != null && roleReq.Role == SuperteamInstance.SuperteamMemberRole.TeamLeader;
        }

        return isLeaderMove;
    }
}
