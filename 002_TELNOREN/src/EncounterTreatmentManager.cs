using System;
using System.Collections.Generic;
using UnityEngine;

public class EncounterTreatmentManager
{
	static readonly string BossAnnounceTitleString = "tf_stageBoss";

	CutsceneCallback _cutsceneCallback;
	public CutsceneCallback CutsceneCallback {get {return _cutsceneCallback;}}

	string _returnToMapCutscene;
	public string ReturnToMapCutscene {get {return _returnToMapCutscene;}}

	// Dictionary of encounter index to announcement callbacks.
	private Dictionary<int, Action> _bossAnnouncementCallbacks = new Dictionary<int, Action>();

	// Dictionary of encounter index to intro camera animation
	private Dictionary<int, string> _introCameras = new Dictionary<int, string>();

	// Masks whether battles use intro cameras or not.
	public bool UseIntroCamera = true;

	/// <summary>
	/// Setup order matters: SetupWithoutCutscenes nulls the cutscene callback, so the callback must
	/// be assigned after it.
	/// </summary>
	public void SetupBeforeBattle(Profile profile, CutsceneManager cutsceneManager, ScriptedBattlePrototype battleProto)
	{
		SetupWithoutCutscenes(cutsceneManager, battleProto);
		_cutsceneCallback = BuildCutsceneCallback(profile, cutsceneManager, battleProto);

		// Only plays cutscenes the first time the battle is played.
		var numCompletions = profile.MapStateManager.GetNumBattlesCompleted(battleProto.ProtoID);
		// The return-to-map cutscene is only recorded on a first play. Otherwise it keeps whatever
		// a previous setup on this instance left in it.
		if (numCompletions == 0)
		{
			_returnToMapCutscene = battleProto.ReturnToMapCutscene;
		}
	}

	// For quick setup where cutscene callback state is not needed.
	public void SetupWithoutCutscenes(CutsceneManager cutsceneManager, ScriptedBattlePrototype battleProto)
	{
		// Clears state from any previous battle, since the maps are keyed by encounter index and
		// would otherwise carry over stale entries.
		_bossAnnouncementCallbacks.Clear();
		_introCameras.Clear();
		_cutsceneCallback = null;

		// Iterate over all encounters and build callbacks based on content.
		for (int i=0; i<battleProto.Encounters.Length; i++)
		{
			var encounterProto = battleProto.Encounters[i];
			if (!string.IsNullOrEmpty(encounterProto.BossAnnouncement))
			{
				_bossAnnouncementCallbacks[i] = BuildAnnouncementCallback (encounterProto.BossAnnouncement);
			}
			if (!string.IsNullOrEmpty(encounterProto.IntroCameraPrefab))
			{
				_introCameras[i] = encounterProto.IntroCameraPrefab;
			}

		}

	}

	private static Action BuildAnnouncementCallback(string localizationKey)
	{
		return () =>
		{
			// Show the UI title for 'BOSS!'
			LocalizationManager localizationManager = RalveRen.Instance.GetLocalizationManager();
			ArenaIntroUIController.TextDefinition textDefinition = 
				new ArenaIntroUIController.TextDefinition(
					localizationManager.T(BossAnnounceTitleString),
					localizationManager.T(localizationKey));

			// The dictionary lookups for announcement and localization run when the callback
			// fires, not when it is built.
			RalveRen.Instance.GetUIManager().Show(ArenaIntroUIController.UIKey, textDefinition, UIGroupStack.ShowFlag.Overlay, 
				143);		// zOrder for arena intro UI. 
		};
	}

	private static CutsceneCallback BuildCutsceneCallback (Profile profile, CutsceneManager cutsceneManager, ScriptedBattlePrototype battleProto)
	{
		// Returns true only when a cutscene was actually played, which happens only on a first
		// play of the battle.
		return (encounterNumber, battleComplete, victory) =>
		{
			// Default return to map is false.
			bool returnToMap = false;

			// Find cutscene for encounter in encounter dictionary.
			string cutsceneName = null;
			// An encounter number past the end of Encounters gives no cutscene instead of
			// throwing. A lost battle also gives none.
			if (!battleComplete && encounterNumber < battleProto.Encounters.Length)
			{
				cutsceneName = battleProto.Encounters[encounterNumber].Cutscene;
			}
			// Support battle complete cutscene, if battle was won and has an end cutscene
			else if (battleComplete && victory)
			{
				cutsceneName = battleProto.EndCutscene;
			}

			// See if we have a cutscene for the current encounter.
			if (!string.IsNullOrEmpty(cutsceneName))
			{
				// Use the battle record to see if a cutscene should play. 
				var numCompletions = profile.MapStateManager.GetNumBattlesCompleted(battleProto.ProtoID);
				if (numCompletions == 0)
				{
					cutsceneManager.PlayCutscene(cutsceneName);
					returnToMap = true;
				}
			} 

			return returnToMap;
		};
	}

	public bool hasBossAnnouncement(int encoutnerNumber)
	{
		return _bossAnnouncementCallbacks.ContainsKey(encoutnerNumber);
	}

	public Action getBossAnnouncement(int encounterNumber)
	{
		// Throws KeyNotFoundException for encounters without an announcement; check
		// hasBossAnnouncement first.
		return _bossAnnouncementCallbacks[encounterNumber] ;
	}

	public bool hasIntroCamera(int encounterNumber)
	{
		return _introCameras.ContainsKey(encounterNumber);
	}

	public string getIntroCamera(int encounterNumber)
	{
		// Throws for encounters without an intro camera; check hasIntroCamera first.
		return _introCameras[encounterNumber] ;
	}

}
