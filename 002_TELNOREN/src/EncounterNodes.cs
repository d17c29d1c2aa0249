/*
 * MonoBehaviour that indexes the TacticalEncounterLayout components under its game object by name
 * and enables one of them for a battle. Start builds the name-keyed dictionary, so Setup, Count
 * and the lookups only work after Start and before Teardown nulls it. Setup picks the layout named
 * by the battle's Room when one exists and otherwise a random one. ChooseLayout then enables only
 * the layout with that name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Manages all tactical layouts in battle scene. 
/// </summary>
public class EncounterNodes : MonoBehaviour
{
	private Dictionary<string, TacticalEncounterLayout> _layouts;
	public TacticalEncounterLayout SelectedLayout { get; private set; }
	public int Count { get { return _layouts.Count; } }

	public bool TryGetLayout(string id, out TacticalEncounterLayout layout)
	{
		return _layouts.TryGetValue(id, out layout);
	}

	public List<TacticalEncounterLayout> GetAllLayouts()
	{
		var result = new List<TacticalEncounterLayout>(_layouts.Count);
		result.AddRange(_layouts.Values);
		return result;
	}

	public void ChooseLayout(TacticalEncounterLayout layout)
	{
		foreach (var lay in _layouts)
		{
			// Matching is by Name, so passing a layout whose name is not stored disables every
			// stored layout while it still becomes SelectedLayout.
			lay.Value.IsEnabled = (layout.Name == lay.Key);
		}

		SelectedLayout = layout;
	}


	public void Start()
	{
		LinkToLayouts();
	}

	protected void OnDestroy()
	{
		Teardown();
	}

	protected void LinkToLayouts()
	{
		_layouts = new Dictionary<string, TacticalEncounterLayout>();
		var layouts = gameObject.GetComponentsInChildren<TacticalEncounterLayout>();

		for (int i = 0, imax = layouts.Length; i < imax; ++i)
		{
			var layout = layouts[i];

			// Dictionary.Add throws on a duplicate key, so two child layouts sharing a Name stop
			// the linking at the second one.
			_layouts.Add(layout.Name, layout);

			// The Camera components inside each layout are destroyed, but their game objects are
			// left in place.
			var tacticalCamerasToDestroy = layout.GetComponentsInChildren<Camera>();
			for (int j = 0; j < tacticalCamerasToDestroy.Length; j++)
			{
				Destroy(tacticalCamerasToDestroy[j]);
			}
		}
	}

	public void Setup(BattleInstance battle, GlobalConfigManager config)
	{
		var layout = TryGetLayout(config, battle);

		ChooseLayout(layout);
	}

	private TacticalEncounterLayout TryGetLayout(GlobalConfigManager config, BattleInstance battle)
	{
		var availableLayouts = new List<TacticalEncounterLayout>(_layouts.Values);

		if (battle != null && !string.IsNullOrEmpty(battle.Room))
		{
			TacticalEncounterLayout desiredLayout = null;
			if (_layouts.TryGetValue(battle.Room, out desiredLayout))
			{
				return desiredLayout;
			}
		}

		// The integer Random.Range excludes its max, so idx is in 0..Count-1. With no layouts the
		// list is empty and indexing it throws.
		var idx = Random.Range(0, availableLayouts.Count);
		return availableLayouts[idx];
	}

	public TacticalEncounterLayout[] GetEncounters()
	{
		var allNodes = new List<TacticalEncounterLayout>(_layouts.Values);
		return allNodes.ToArray();
	}

	public void Teardown()
	{
		_layouts = null;
	}

	public override string ToString()
	{
		return $"[EncounterNodes: SelectedLayout={SelectedLayout.ToString()}, Count={(_layouts == null ? 0 : Count)}]";
	}
}
