/*
 * Drives the smoke tool through team setup on the versus hub. It fills a superteam with owned
 * characters, picked either at random or by proto ID, then asks the superteam manager to update.
 * Later it presses the cost button to start a battle. The _updateInProgress flag links these
 * steps: the build methods set it, the update callback clears it, and GoToBattle waits while it is
 * set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SuperTeamSmokeState : ISmokeToolState
{
	/// <summary>
	/// Only the UpdateSuperteams completion callback clears this; while it is true, GoToBattle
	/// presses nothing and reports InProgress.
	/// </summary>
	private bool _updateInProgress = false;

    public SuperTeamSmokeState(SmokeTool smokeTool) : base(smokeTool)
    {
		
	}			

	public override TransitionStatus BuildRandomSuperteam()
	{
		VersusUIHub versusUIHub = UnityEngine.Object.FindObjectOfType<VersusUIHub> ();
		if( versusUIHub == null )
		{
			return TransitionStatus.Failed;
		}

		// Selects team 0 on the hub, the same team index that BuildSuperteamWithNumberOfHeroes
		// fills.
		versusUIHub.OnTeamClicked (0);
		BuildSuperteamWithNumberOfHeroes (4);
		_updateInProgress = true;
		Profile profile = RalveRen.Instance.GetProfile ();		
		profile.SuperteamManager.UpdateSuperteams (() => 
			{
				_updateInProgress = false;
			});	
		
		return TransitionStatus.Complete;
	}

	public override TransitionStatus GoToBattle()
	{
		if( _updateInProgress )
			return TransitionStatus.InProgress;
		
		CurrencyButton[] buttonsFound = GameObject.FindObjectsOfType<CurrencyButton>();
		for( int i = 0 ; i < buttonsFound.Length ; ++i )
		{
			// The first CurrencyButton with this name decides the result: if it is enabled and
			// clickable it is pressed, otherwise InProgress lets the caller retry.
			if( buttonsFound[i].name == "Costbutton" )
			{
				if( buttonsFound[i].button.enabled && buttonsFound[i].button.isClickEnabled )
                {
					buttonsFound[i].button.SendMessage("OnClick");					
					// After the click, control passes to the state that waits for the battle to
					// start.
					_smokeTool.SetState(_smokeTool.State<WaitForBattleStartSmokeState>());
					return TransitionStatus.Complete;
				}
				else
                {
					return TransitionStatus.InProgress;
				}				
			}
		}
		return TransitionStatus.Failed;		
	}

	private void BuildSuperteamWithNumberOfHeroes( int count )
	{
		Profile profile = RalveRen.Instance.GetProfile();
		List<CharacterInstance> characters = profile.CharacterManager.OwnedCharacters;
		List<int> usedRandomIndeces = new List<int> ();
		// The loop is bounded by the owned count, so with 3 characters owned and count 4 only
		// slots 0 to 2 are filled. This bound also guarantees an unused index exists, so the retry
		// loop ends.
		for (int i = 0; i < count && i < characters.Count; ++i)
		{			
			int randomIndex;
			bool valueFound = false;
			// Redraws until the index differs from every earlier pick, so no character fills two
			// slots.
			do
			{
				randomIndex = UnityEngine.Random.Range(0, characters.Count);
				valueFound = false;
				for(int j = 0; j < usedRandomIndeces.Count; ++j)
				{
					if( usedRandomIndeces[j] == randomIndex )
					{
						valueFound = true;
					}
				}			
			} while( valueFound );
		
			profile.SuperteamManager.AddCharacterToSuperteam(0, i, characters[randomIndex].GetID(), null);
			usedRandomIndeces.Add(randomIndex);
		}
	}

	public override TransitionStatus BuildSuperteamForIDs( string[] characterProtoIDs, int superTeam )
	{
		VersusUIHub versusUIHub = UnityEngine.Object.FindObjectOfType<VersusUIHub> ();
		if( versusUIHub == null )
		{
			return TransitionStatus.Failed;
		}

		//Tell the HUB which team we are going to edit
		versusUIHub.OnTeamClicked (superTeam);
		_updateInProgress = true;
		//Get the profile and owned characters
		Profile profile = RalveRen.Instance.GetProfile ();
		List<CharacterInstance> characters = profile.CharacterManager.OwnedCharacters;
		//Loop through the characters and add them to the team based on their ids
		for( int i = 0; i < characterProtoIDs.Length && i < SuperteamManager.CharactersPerSuperteam; ++i )
		{
			string id = GetCharacterID( characterProtoIDs[i], characters );
			if(id != null)
			{
				profile.SuperteamManager.AddCharacterToSuperteam(superTeam, i, id, null);
			}
			else
			{
				// An unmatched proto ID ends the method at once, before UpdateSuperteams runs, and
				// slots added earlier stay added.
				return TransitionStatus.Failed;
			}
		}
		//Update the character data
		profile.SuperteamManager.UpdateSuperteams (() => 
			{
				_updateInProgress = false;
			});	
		return TransitionStatus.Complete;
	}

	private string GetCharacterID( string characterProtoIDs, List<CharacterInstance> characters )
	{
		// The first owned character with a matching proto ID wins; null means none is owned.
		for( int i = 0; i < characters.Count; ++i )
		{
			if( characters[i].ProtoID == characterProtoIDs )
			{
				return characters[i].GetID( );
			}
		}
		return null;
	}

	
}
