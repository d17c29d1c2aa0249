/*
 * Yields 1 when the context character is owned and unlocked, is not at max level, and has enough
 * XP to cover a level up; otherwise it yields 0. The result is then clamped. The value is
 * recomputed and reported whenever a shopping cart, XP application or inventory event arrives.
 */
using UnityEngine;

public class CharacterLevelUpBadgeInput : BadgeInput, IEventListener
{
	private CharacterBadgeContext context;
	private HeroLevelUpUC levelUpController;
	
	public CharacterLevelUpBadgeInput(Json.Value args) : base(args) {}
	
	public override int Value { get; protected set; }
	
	private void CalculateValue()
	{
		int value = 0;
		CharacterInstance characterInstance = context == null ? null : RalveRen.Instance.GetProfile().CharacterManager.GetCharacterById(context.characterId);

		// The conditions are checked in order. OwnsCharacter confirms the instance exists before
		// ProtoID is read, and the controller null check comes before either controller call.
		if(OwnsCharacter && levelUpController != null && !levelUpController.IsMaxLevel(characterInstance.ProtoID) && levelUpController.HasEnoughXPToCoverLevelUp(characterInstance.ProtoID))
		{
			value = 1;
		}
			
		Value = ClampValue(value);
	}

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
		
		// The controller is fetched before CalculateValue, which treats a null controller as a
		// value of 0.
		levelUpController = RalveRen.Instance.GetHeroLevelUpController();
		
		RalveRen.Instance.GetEventManager().AddListener(this, "UpdateShoppingCart");
		RalveRen.Instance.GetEventManager().AddListener(this, "LevelUpApplyXP"); 
		RalveRen.Instance.GetEventManager().AddListener(this, "InventoryChanged");
		
		CalculateValue();
	}
	
	public bool HandleEvent(IEvent evt)
	{
		// Only the three subscribed event names cause a recalculation. Any other event is ignored.
		if(evt.GetName() == "UpdateShoppingCart" || evt.GetName() == "LevelUpApplyXP" || evt.GetName() == "InventoryChanged")
		{
			CalculateValue();
			OnUpdated();
		}
		
		return false;
	}
	
	public override void Teardown()
	{
		// Detaching is skipped when no application instance exists.
		if(RalveRen.Instance != null)
		{
			RalveRen.Instance.GetEventManager().DetachListener(this, "UpdateShoppingCart");
			RalveRen.Instance.GetEventManager().DetachListener(this, "LevelUpApplyXP");
			RalveRen.Instance.GetEventManager().DetachListener(this, "InventoryChanged");
		}
	}
	
}
