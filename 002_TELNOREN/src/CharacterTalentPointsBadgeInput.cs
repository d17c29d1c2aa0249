/*
 * Counts the move upgrades the context character can perform and afford. For each move, the skill
 * tree controller is asked about the primary and the secondary upgrade, and each one available
 * adds one. The total is then clamped. It is recomputed and reported on "LevelUp" and on the
 * profile's talents-updated event.
 */
using UnityEngine;

public class CharacterTalentPointsBadgeInput : BadgeInput, IEventListener
{
	private CharacterBadgeContext _context;
	private HeroSkillTreeController _skillController;
	
	public CharacterTalentPointsBadgeInput(Json.Value args) : base(args) {}
	
	public override int Value { get; protected set; }
	
	private void CalculateValue()
	{
		// _context is read without a null check, so Setup must be given a CharacterBadgeContext.
		// An unknown character id gives a count of 0.
		CharacterInstance currentHero = RalveRen.Instance.GetProfile().CharacterManager.GetCharacterById(_context.characterId);
		int retVal = 0;
		
		if(currentHero != null)
		{
			var currentMoveList = currentHero.moveList;
			for(int i = 0; i < currentMoveList.Count; ++i)
			{
				// Moves of type Other are skipped unless they are passive. Example: three counted
				// moves with both upgrades available give 6 before the clamp.
				if(currentMoveList[i].AbilityType == CombatAbility.AbilityMoveType.Other && 
					!currentMoveList[i].IsPassive())
					continue;
				
				bool primaryUpgradeApplicable = _skillController.CanPerformAndAffordMoveUpgrade(currentHero.GetPrototype().ProtoID, currentMoveList[i], false);
				bool secondaryUpgradeApplicable = _skillController.CanPerformAndAffordMoveUpgrade(currentHero.GetPrototype().ProtoID, currentMoveList[i], true);
				
				if(primaryUpgradeApplicable)
					retVal++;
				if(secondaryUpgradeApplicable)
					retVal++;
			}
		}
		
		
		Value = ClampValue(retVal);
	}
	
	public override void Setup(IBadgeContext context, System.Action<int> onValueChanged)
	{
		base.Setup(context, onValueChanged);
		
		_context = context as CharacterBadgeContext;
		// The controller must be set before CalculateValue runs below.
		_skillController = RalveRen.Instance.GetSkillTreeController();
		
		RalveRen.Instance.GetEventManager().AddListener(this, "LevelUp");
		RalveRen.Instance.GetEventManager().AddListener(this, Profile.TalentsUpdatedEventName);
		
		CalculateValue();
	}
	
	public bool HandleEvent(IEvent evt)
	{
		if(evt.GetName().Equals("LevelUp"))
		{
			CalculateValue();
			OnUpdated();
		}
		// These are two separate checks, so an event only triggers the recalculation whose name it
		// matches.
		if(evt.GetName().Equals(Profile.TalentsUpdatedEventName))
		{
			CalculateValue();
			OnUpdated();
		}
		
		return false;
	}

	public override void Teardown()
	{
		if(RalveRen.Instance != null)
		{
			RalveRen.Instance.GetEventManager().DetachListener(this, "LevelUp");
			RalveRen.Instance.GetEventManager().DetachListener(this, Profile.TalentsUpdatedEventName);
		}
	}

}
