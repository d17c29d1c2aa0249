using System;
using System.Collections.Generic;

/// <summary>
/// Character controller for human controlled characters.  Will make a decision (choose an ability and target)
/// based on data handed to it from the human player minigame layer.
/// </summary>
public class PlayerCharacterController : AbstractCharacterController
{
    #region Properties

    /// <summary>
    /// Set by MakeDecision from the input layer and read by TryMakeDecision on later calls.
    /// </summary>
    public CharacterControllerDecision Decision { get; private set; }

    /// <summary>
    /// Targets, if there are any.
    /// </summary>
    public List<CombatantInstance> Targets { get; private set; }

    /// <summary>
    /// Flagged when the controller is waiting for input from the minigame layer about what ability to use.
    /// </summary>
    public bool IsActive { get; private set; }

    private bool _teardown = false;    
    #endregion

    public PlayerCharacterController()
    {
    }

    public override CharacterControllerType Type
    {
        get { return CharacterControllerType.PlayerCharacterController; }
    }

    public override void Setup()
    {
        Decision = null;
        Targets = null;
        IsActive = false;
    }

    /// <summary>
    /// Returns false until a valid choice arrives. The first call while idle sends one select
    /// request; later calls only check the stored Decision. A paused battle returns before any
    /// request is sent.
    /// </summary>
    public override bool TryMakeDecision(GlobalConfigManager globalConfig, BattleModel battleModel, CombatantInstance combatant, List<CombatantInstance> potentialTargets, ref CharacterControllerDecision decision)
    {
        if (battleModel.Paused)
        {
            return false;
        }

        if (!IsActive)
        {
            // Targets are kept for MakeDecision, which looks up the chosen target id in them.
            if (potentialTargets == null)
            {
                throw new ArgumentNullException("PotentialTargets was null when fed to PlayerCharacterController to try to make a decision");             
            }

            Targets = potentialTargets;
            Decision = null;
            battleModel.EventManager.QueueEvent(new ObjectEvent(BattleManager.RequestSelectAbilityEvent, combatant));
            IsActive = true;
        }

        bool hasFoundDecision = false;

        if (Decision != null)
        {
            if (IsValidTarget(Decision, combatant, potentialTargets))
            {
                decision = Decision;
                hasFoundDecision = true;
                IsActive = false;
                battleModel.EventManager.QueueEvent(new ObjectEvent(BattleManager.ValidSelectionEvent, combatant.Id));
            }
            else
            {
                Decision.Teardown();
                Decision = null;

                battleModel.EventManager.QueueEvent(new ObjectEvent(BattleManager.InvalidSelectionEvent, combatant.Id));
            }
        }

        return hasFoundDecision;
    }

    /// <summary>
    /// After Teardown, MakeDecision throws until the controller is created again; Setup does not
    /// clear this flag.
    /// </summary>
    public override void Teardown()
    {
        if (Decision != null)
        {
            Decision.Teardown();
        }

        Decision = null;
        Targets = null;
        IsActive = false;
        _teardown = true;
    }

    /// <summary>
    /// No target always passes. Friendly moves need the same faction and a dead state that matches
    /// the move. Single-enemy moves must be in the filtered enemy list. Anything else only needs
    /// another faction.
    /// </summary>
    private bool IsValidTarget(CharacterControllerDecision decision, CombatantInstance combatant, List<CombatantInstance> potentialTargets)
    {
        bool isValidSelection;
        //for things targeting 'ally' targetting themselves works just fine
        //need to check that the target matches the Move's Dead condition
        if (decision.PriorityTarget == null)
        {
            isValidSelection = true;
        }
        else if (decision.Move.TargetsFriendly)
        {
            isValidSelection = ((decision.PriorityTarget.FactionID == combatant.FactionID)
                && (decision.Move.TargetsDead == decision.PriorityTarget.IsDead));
        }
        else if (decision.Move.TargetType == CombatAbility.AbilityTargetType.EnemySingle)
        {
            List<CombatantInstance> potentialEnemyTargets = CombatUtils.GetCombatantList();
            TargetUtils.FindEnemySingleTargets(combatant, potentialTargets, potentialEnemyTargets);
            CombatAbility.TargetStatusType targetStatusType = (decision.Move.TargetsDead) 
                                                                ? CombatAbility.TargetStatusType.Dead 
                                                                : CombatAbility.TargetStatusType.Alive;
            TargetUtils.FilterTargetsByAliveStatus(targetStatusType, potentialEnemyTargets);

            isValidSelection = potentialEnemyTargets.Contains(decision.PriorityTarget);
            CombatUtils.PutCombatantList(potentialEnemyTargets);
        }
        else
        {
            isValidSelection = decision.PriorityTarget.FactionID != combatant.FactionID;
        }

        return isValidSelection;
    }

    /// <summary>
    /// Fed info from the human player minigame layer about their decision.  This figures out actual target/move
    /// instances and gathers them up into a CharacterControllerDecision for consumption by the battle simulation.
    /// </summary>
    public override void MakeDecision(CombatantInstance combatant, string moveId, string priorityTargetID)
    {
        if (_teardown)
        {
            throw new InvalidOperationException("Trying to MakeDecision but the controller was teardown");    
        }
        

        if (combatant == null)
        {
            throw new ArgumentNullException("combatant was null when fed to playerCharacterController for moveId " + moveId);
        }

        Decision = new CharacterControllerDecision();
        Decision.Setup();
        Decision.Move = combatant.GetMoveById(moveId);

        if (!string.IsNullOrEmpty(priorityTargetID))
        {
            if(Targets == null)
            {
                throw new ArgumentNullException("Targets was null when fed to playerCharacterController for moveId " + moveId);    
            }
            
            Decision.PriorityTarget = Targets.Find(x => { return x.Id == priorityTargetID; });
        }
    }
}
