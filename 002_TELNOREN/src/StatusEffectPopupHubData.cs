using UnityEngine;

/**
 * @brief
 *          Required data object for the Tooltip popup
 * **/
public sealed class StatusEffectPopupHubData : IPopupData
{

	private CombatantInstance _combatant;

	/// <summary>
	/// Base constructor for Tooltip.
	/// </summary>
	/// <param name='combatant'>
	/// The combatant whose status effects are shown.
	/// </param>
	public StatusEffectPopupHubData(CombatantInstance combatant)
	{
		this._combatant = combatant;
	}

	/// <summary>
	/// Gets the combatant.
	/// </summary>
	/// <value>
	/// The combatant whose status effects are shown.
	/// </value>
	public CombatantInstance Combatant
	{
		get { return this._combatant; }
	}
}
