/*
 * Fills templateList with one bond view per unordered pair of team slots, in the order (0,1),
 * (0,2), and so on up to (1,2) and beyond, and Setup passes the app on to each template.
 */
using UnityEngine;
using System.Collections.Generic;

public class VersusBondsInfoHub : MonoBehaviour {

	GameObject _pickerLeaderItemPrefab;
	public VersusBondTemplate[] templateList;

	public void Setup(RalveRen app)
	{
		for (int i = 0; i < templateList.Length; i++)
		{
			if (templateList[i] != null)
			{
				templateList[i].Setup(app);
			}
		}
	}

	public void UpdateBonds(CharacterInstance[] currentSuperteam)
	{
		// Counts every pair, including skipped ones, so template k always shows the same slot
		// pair. For example, with 4 slots there are 6 pairs, and any template past the sixth is
		// never touched.
		int consecutive = 0;
		BondManager bondMan = RalveRen.Instance.GetBondManager();
		
		List<CharacterInstance> validInstances = new List<CharacterInstance>(currentSuperteam);
		// Nulls are removed only for the bond lookup; the pair loop walks the original array, so
		// empty slots keep their positions.
		validInstances.RemoveAll(item => item == null);
		
		List<Bond> bonds = bondMan.GetBondsForSuperteam(validInstances);
		
		for (int i = 0; i < currentSuperteam.Length; i++)
		{
			for (int next = i + 1; next < currentSuperteam.Length; next++)
			{
				if (consecutive < templateList.Length && templateList[consecutive] != null)
				{
					if (currentSuperteam[i] != null && currentSuperteam[next] != null)
					{
						Bond currentBond = bondMan.GetActiveBond(currentSuperteam[i], currentSuperteam[next], bonds);
						
						if (currentBond != null)
						{
							templateList[consecutive].UpdateBond(currentBond);
						}else{
							templateList[consecutive].UpdateInactiveBond(currentSuperteam[i], currentSuperteam[next]);
						}
					}else{
						// A pair with an empty slot is cleared, not hidden.
						templateList[consecutive].ClearBond();
					}
				}
				
				consecutive++;
			}
		}
	}
}
