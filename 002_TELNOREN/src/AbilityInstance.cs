/*
 * Wraps a CombatAbility and mirrors its nested Abilities as a tree of AbilityInstance children,
 * built recursively in Setup and released depth-first in Teardown. HasType and WillApplyModifier
 * walk that tree, while the getters and TryExecute forward to the wrapped ability alone.
 */
using System;
using System.Collections.Generic;

public class AbilityInstance {
    public CombatAbility CombatAbility {
        get {
            return _ability;
        }
    }

    public CombatAbility.AbilityTargetType TargetType {
        get {
            return _ability.TargetType;
        }
    }

    public AbilityInstance() {
    }

    /// <summary>
    /// Setup must run before any other member, because every getter reads _ability and the tree
    /// walks read _abilities. Each nested ability gets its own child, set up in the same order as
    /// abilityData.Abilities.
    /// </summary>
    public void Setup(CombatAbility abilityData) {
        _abilities = new List<AbilityInstance>();
        _ability = abilityData;

        for(int i = 0; i < abilityData.Abilities.Count; ++i) {
            AbilityInstance inst = new AbilityInstance();
            inst.Setup(abilityData.Abilities[i]);
            _abilities.Add(inst);
        }
    }

    /// <summary>
    /// Children are torn down before the list is cleared and both references are dropped, so a
    /// torn-down instance needs another Setup before it can be queried again.
    /// </summary>
    public void Teardown() {
        _abilities.ForEach(x => x.Teardown());
        _abilities.Clear();
        _abilities = null;
        _ability = null;
    }

    public string GetAbilityType() {
        return _ability.Type;
    }

    public string GetSubType() {
        return _ability.GetSubType();
    }

    public float GetValue() {
        return _ability.GetValue();
    }

    public bool TargetsDead() {
        return _ability.TargetsDead;
    }

    /// <summary>
    /// Depth-first search that is true if this ability or any descendant has the type, and stops at
    /// the first match.
    /// </summary>
    public bool HasType(string type) {
        bool hasType = false;
        if(_ability.Type == type) {
            hasType = true;
        }
        if(!hasType) {
            for(int i = 0; i < _abilities.Count; ++i) {
                AbilityInstance ab = _abilities[i];
                if(ab.HasType(type)) {
                    hasType = true;
                    break;
                }
            }
        }
        return hasType;
    }

    /// <summary>
    /// Returns null when CanExecute rejects execInfo, otherwise the history list from Execute.
    /// Child instances are not executed here.
    /// </summary>
    public List<AbilityHistory> TryExecute(List<Modifier> moveMods, MoveExecutionInfo execInfo) {
        List<AbilityHistory> history = null;
        bool canExecute = _ability.CanExecute(execInfo);
        if(canExecute) {
            history = _ability.Execute(moveMods, execInfo);
        }
        return history;
    }

    /// <summary>
    /// True if any descendant (checked first) or this node, when it is an ApplyModifierAbility,
    /// reports that it will apply modifierType. Other ability kinds only count through their
    /// children.
    /// </summary>
    public bool WillApplyModifier(MoveExecutionInfo execInfo, string modifierType) {
        // inner abilites first
        for(int i = 0; i < _abilities.Count; ++i) {
            if(_abilities[i].WillApplyModifier(execInfo, modifierType)) {
                return true;
            }
        }
        // apply modifier check
        if(_ability is ApplyModifierAbility) {
            bool willApply = (_ability as ApplyModifierAbility).WillApplyModifier(execInfo, modifierType);
            if(willApply) {
                return true;
            }
        }
        return false;
    }

    private CombatAbility _ability;
    private List<AbilityInstance> _abilities;
}
