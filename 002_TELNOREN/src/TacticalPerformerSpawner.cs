/*
 * Spawns and despawns the performer for one combatant at this object's position. It reads the
 * combatant's view entry and faction through the shared controller, points the performer in its
 * team's facing from the parent layout, and announces each spawn and despawn on the controller's
 * event manager. Setup must run first so the controller and the shadow quality setting are
 * available.
 */
using UnityEngine;

public class TacticalPerformerSpawner : MonoBehaviour
{
	public static readonly string PerformerSpawnedEvent = "PerformerSpawned";
	public static readonly string PerformerDespawnedEvent = "PerformerDespawned";
	public static readonly string SpawnCharacterEvent = GameEvents.SYSTEM_TRACKEVENT_SPAWNCHARACTER;

	private HeroPerformersUC _performersController;
	private string _combatantID;
	private TacticalPerformer _performer;
	private int _shadowSetting;


	public string CombatantID { get { return _combatantID; } }
	public TacticalPerformer Performer { get { return _performer; } }

	public bool IsPerformerReady()
	{
		return _performer != null && _performer.IsLoaded;
	}

	public void Setup(HeroPerformersUC performersUC, QualitySettingsManager quality)
	{
		_performersController = performersUC;

		// The "Shadows" quality extra is passed unchanged to each spawned performer, which maps it
		// to a shadow component.
		quality.GetExtra("Shadows", out _shadowSetting);
	}

	public void Teardown()
	{
		_performersController = null;
	}

	public void SpawnCombatantByID(string combatantID)
	{
		_combatantID = combatantID;

		LoggingManager.Log("Instantiate Tactical Performer " + _combatantID + " Now!");
		
		CharacterViewData.CharacterViewEntry viewEntry = _performersController.GetCharacterViewEntryByCombatantID(_combatantID);
		
		// The parent object must carry a TacticalEncounterLayout, because team facing is read from
		// it.
		TacticalEncounterLayout layout = transform.parent.GetComponent<TacticalEncounterLayout>();
		DebugUtils.Assert(layout != null, "TacticalPerformerSpawner is expected to be parented under a TacticalEncounterLayout");
		
		int factionID = _performersController.GetFactionByCombatantID(_combatantID);
		Vector3 facing = layout.GetTeamFacing(factionID);
		
		_performer = PerformerFactory.CreateTacticalPerformer(_combatantID);
		DebugUtils.Assert(_performer != null, "Could not properly setup performer for ", _combatantID);


		TacticalPerformer.PerformerConfig config = new TacticalPerformer.PerformerConfig(
			_combatantID,
			factionID,
			transform.position,
			facing,
			viewEntry,
			_shadowSetting);
		_performer.Setup(config, _performersController);

		// The spawn announcement is queued for later delivery rather than triggered at once.
		_performersController.EventManager.QueueEvent(new ObjectEvent(PerformerSpawnedEvent, new TacticalPerformerSpawnerData()
			{
				CombatantID = _combatantID,
				Model3D = _performer.gameObject.transform
			}));
	}

	public void DespawnCombatant()
	{
		// The despawn event is triggered right away, before Teardown and Destroy, so listeners can
		// still reach the model's transform.
		_performersController.EventManager.TriggerEvent(new ObjectEvent(PerformerDespawnedEvent, new TacticalPerformerSpawnerData()
			{
				CombatantID = _combatantID,
				Model3D = _performer.gameObject.transform
			}));
		_combatantID = null;
		_performer.Teardown();
		Destroy(_performer.gameObject);
		_performer = null;
	}

	public class TacticalPerformerSpawnerData
	{
		public string CombatantID;
		public Transform Model3D;
	}
}
