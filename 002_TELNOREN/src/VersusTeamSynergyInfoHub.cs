/*
 * Shows the team synergy bond for the current team, or fixed no-synergy texts when none is found.
 * Setup must run first, to keep the app for the bond manager and localization.
 */
using UnityEngine;
using System.Collections.Generic;

public class VersusTeamSynergyInfoHub : MonoBehaviour {
	
	RalveRen _app;
	public UILabel synergyTitle, synergyDescription;

	public void Setup(RalveRen app)
	{
		_app = app;
	}

	public void UpdateTeamSynergy(CharacterInstance[] currentSuperteam)
	{
		LocalizationManager loc = _app.GetLocalizationManager();
		BondManager bondMan = _app.GetBondManager();
		
		// Empty slots are removed before the bond lookup.
		List<CharacterInstance> validInstances = new List<CharacterInstance>(currentSuperteam);
		validInstances.RemoveAll(item => item == null);
		
		List<Bond> bonds = bondMan.GetBondsForSuperteam(validInstances);

		Bond teamSynergy = null;
		// Only the first team bond, in list order, is shown; any later ones are ignored.
		for (int i = 0; i < bonds.Count; i++)
		{
			if (bonds[i].IsTeamBond){
				teamSynergy = bonds[i];
				break;
			}
		}

		if (teamSynergy != null){
			synergyTitle.text = loc.T(teamSynergy.BondInfo.Move.Name);
			synergyDescription.text = loc.T(teamSynergy.BondInfo.Move.Description);
		}else{
			synergyTitle.text = loc.T("tf_versus_no_team_synergy_bonus_title");
			synergyDescription.text = loc.T("tf_versus_no_team_synergy_bonus_desc");
		}
	}
}
