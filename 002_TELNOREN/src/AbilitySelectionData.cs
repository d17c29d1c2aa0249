// A targeting item used to store the AbilitySelectorMenu selections for an AI character.
// This is used in the CombatSimInterface class.
public class AbilitySelectionData
{
    /// <summary>
    /// Selections are stored by id strings, not object references.
    /// </summary>
    public string characterID;
    public string priorityTargetID;
    public string abilityProtoID;
    
    public AbilitySelectionData(string characterID_, string priorityTargetID_, string abilityProtoID_)
    {
        characterID = characterID_;
        priorityTargetID = priorityTargetID_;
        abilityProtoID = abilityProtoID_;
    }
}
