/*
 * Yields 1 when the context character exists, is unlocked, and the rank-up controller's
 * CanUnlockCharacter returns true; otherwise it yields 0. The result is then clamped. Any
 * inventory change recomputes the value. A rank-up event recomputes it only when the event's proto
 * id matches this character.
 */
using UnityEngine;

public class CharacterUnlockableBadgeInput : BadgeInput, IEventListener
{
	private CharacterBadgeContext context;
	private HeroRankUpController rankUpController;
	
	public CharacterUnlockableBadgeInput(Json.Value args) : base(args) {}
	
	public override int Value { get; protected set; }
	
	private void CalculateValue()
	{
		int value = 0;
		// A missing context or controller leaves the value at 0.
		if(context != null && rankUpController != null)
		{
			CharacterInstance characterInstance = RalveRen.Instance.GetProfile().CharacterManager.GetCharacterById(context.characterId);
			if(characterInstance != null && characterInstance.IsUnlocked() && 
				rankUpController.CanUnlockCharacter(characterInstance.ProtoID, RalveRen.Instance.GetProfile()))
			{
				value = 1;
			}
		}
		
		Value = ClampValue(value);
	}
	
	public override void Setup(IBadgeContext context, System.Action<int> onValueChanged)
	{
		base.Setup(context, onValueChanged);
		
		this.context = context as CharacterBadgeContext;
		
		rankUpController = RalveRen.Instance.GetHeroRankUpController();
		RalveRen.Instance.GetEventManager().AddListener(this, Profile.CharacterRankedUpEventName);
		RalveRen.Instance.GetEventManager().AddListener(this, "InventoryChanged");
		
		CalculateValue();
	}
	
	public bool HandleEvent(IEvent evt)
	{
		if(evt.GetName() == "InventoryChanged")
		{
			CalculateValue();
			OnUpdated();
		}
		else if(evt.GetName() == Profile.CharacterRankedUpEventName)
		{
			// The event data is read as a proto id string. Data of another type becomes null and
			// matches no character.
			string protoID = evt.GetData() as string;
			if (context != null)
			{
				CharacterInstance characterInstance = RalveRen.Instance.GetProfile().CharacterManager.GetCharacterById(context.characterId);
				// Rank-ups of other characters are ignored, so the callback is not triggered
				// needlessly.
				if(characterInstance != null && protoID == characterInstance.ProtoID)
				{
					CalculateValue();
					OnUpdated();
				}
			}
		}
		
		return false;
	}
	
	public override void Teardown()
	{
		if(RalveRen.Instance != null)
		{
			RalveRen.Instance.GetEventManager().DetachListener(this, Profile.CharacterRankedUpEventName);
			RalveRen.Instance.GetEventManager().DetachListener(this, "InventoryChanged");
		}
	}

}
