/*
 * Yields 1 when the context character is owned and unlocked and the gear controller says its gear
 * can level up; otherwise it yields 0. The result is clamped by the input's range. Setup
 * subscribes to five events, and each of them triggers a recalculation followed by OnUpdated.
 * Teardown detaches the same five events.
 */
using UnityEngine;

public class CharacterGearUpgradeBadgeInput : BadgeInput, IEventListener
{
	private CharacterBadgeContext context;
	private HeroGearController gearController;
	
	public CharacterGearUpgradeBadgeInput(Json.Value args) : base(args) {}
	
	public override int Value { get; protected set; }
	
	private void CalculateValue()
	{
		// characterInstance is null when there is no context. The && below short-circuits, so
		// CanLevelUpGear only runs after OwnsCharacter has confirmed the character exists.
		CharacterInstance characterInstance = context == null ? null : RalveRen.Instance.GetProfile().CharacterManager.GetCharacterById(context.characterId);

		Value = ClampValue(OwnsCharacter && gearController.CanLevelUpGear(characterInstance.ProtoID, RalveRen.Instance.GetProfile()) ? 1 : 0);
	}

	/// <summary>
	/// Fetches the character again by id and requires it to be unlocked. A missing context or an
	/// unknown id counts as not owned.
	/// </summary>
	private bool OwnsCharacter {
		get {
			if(context == null)
				return false;
			CharacterInstance instance = RalveRen.Instance.GetProfile().CharacterManager.GetCharacterById(context.characterId);
			return instance != null && instance.IsUnlocked();
		}
	}
	
	public override void Setup(IBadgeContext context, System.Action<int> onValueChanged)
	{
		base.Setup(context, onValueChanged);
		
		this.context = context as CharacterBadgeContext;
		
		// The controller must be set before CalculateValue, which calls it.
		gearController = RalveRen.Instance.GetHeroGearController();
		
		RalveRen.Instance.GetEventManager().AddListener(this, "GearLeveledUp");
		RalveRen.Instance.GetEventManager().AddListener(this, "InventoryChanged");
		RalveRen.Instance.GetEventManager().AddListener(this, "UpdateShoppingCart");
		RalveRen.Instance.GetEventManager().AddListener(this, "LevelUpApplyXP");
		RalveRen.Instance.GetEventManager().AddListener(this, "GearStatusUpdated");
		
		// Computes the starting value without invoking the callback. Later changes are reported
		// through HandleEvent.
		CalculateValue();
	}
	
	public bool HandleEvent(IEvent evt)
	{
		switch(evt.GetName()) {
		case "GearLeveledUp":
		case "InventoryChanged":
		case "UpdateShoppingCart":
		case "LevelUpApplyXP":
		case "GearStatusUpdated":
			CalculateValue();
			OnUpdated();
			break;
		default:
			break;
		}
				
		return false;
	}
	
	public override void Teardown()
	{
		// Detaching is skipped when no application instance exists.
		if(RalveRen.Instance != null)
		{
			RalveRen.Instance.GetEventManager().DetachListener(this, "GearLeveledUp");
			RalveRen.Instance.GetEventManager().DetachListener(this, "InventoryChanged");
			RalveRen.Instance.GetEventManager().DetachListener(this, "UpdateShoppingCart");
			RalveRen.Instance.GetEventManager().DetachListener(this, "LevelUpApplyXP");
			RalveRen.Instance.GetEventManager().DetachListener(this, "GearStatusUpdated");
		}
	}
	
}
