/*
 * Fills a preview panel for one survival threat node. It rebuilds the defending characters from
 * the node's battle JSON and places one portrait per character in the enemy slots, with health
 * bars taken from their saved status. Their power is summed into the recommended score, which is
 * shown together with the node's name and threat description. An information click opens the
 * affinity wheel popup.
 */
using System.Collections.Generic;
using Json;
using UnityEngine;

public class SurvivalModeVersusInfoHub : MonoBehaviour
{
	public UIWidget[] enemyPositions;
	public UILabel recommendedPowerScore;
	public UILabel SubtitleLabel;
	public UILabel DescriptionLabel;
	/// <summary>
	/// Sum of defender power from the last Setup call that had a node; left unchanged when Setup
	/// gets null.
	/// </summary>
	public int recommendedScore;

	private RalveRen _app;

	private void Awake()
	{
	}

	public void Setup( RalveRen app, SurvivalModeManager.ThreatNode node )
	{
		_app = app;

		var loc = _app.GetLocalizationManager();

		// A null node leaves every label and slot untouched.
		if( node != null ) {
			ProtoDBManager pdb = _app.GetProtoDB();

			Json.Value combatData = node.BattleJson;

			//get characters that can easily be operated on
			List<CharacterInstance> characters = new List<CharacterInstance>();
			var charSet = combatData[ "DefenderCharacterData" ];
			charSet.ForeachArray( ( i, v ) => {
				var ci = new CharacterInstance();
				ci.Setup( _app.GetAssetManager(), _app.GetProtoDB(), _app.GetGlobalConfig() );
				ci.Load( _app.GetCharacterAttributeIndex(), v, _app.GetProgressionDataManager() );
				characters.Add( ci );
			} );

			Json.Value characterStatus = combatData[ "DefenderCharacterStatus" ];

			// Slots are emptied before refilling. Characters are placed by index, so there must be
			// at least as many slots as defenders.
			for( int i = 0; i < enemyPositions.Length; ++i )
				FrameworkHelpers.ClearChildrenUnderRootObject( enemyPositions[ i ].transform );

			recommendedScore = 0;

			for( int i = 0; i < characters.Count; ++i ) {
				// The first defender uses fragment size 3 and the rest use size 2.
				var es = (Helpers.ElementFragmentSize)( ( i == ( 0 ) ) ? 3 : 2 );
				var cgo = Helpers.AddCharacterUItoComponent( characters, pdb, enemyPositions[ i ], characters[ i ].ProtoID, characters[ i ].Rank,
					false, false, es, true );
				recommendedScore += characters[ i ].GetPower();

				HeroPickerItemController hero = cgo.GetComponent<HeroPickerItemController>();
				CharacterStatusData remaining = GetCharacterStatus( characters[ i ].ID, characterStatus );
				// No status object at all means full health and no shields. A living defender gets
				// bars as fractions of max HP at its rank and level, so 600 health of 1000 gives
				// 0.6. A dead defender, or one without an entry, is shown empty and desaturated.
				if( characterStatus.IsNull ) {
					hero.ShowHealthBars( 1.0f, 0.0f );
				} else if( remaining != null && !remaining.IsDead ) {
					float maxHP = characters[ i ].GetMaxHP( characters[ i ].Rank, characters[ i ].Level );
					hero.ShowHealthBars( remaining.Health / maxHP, remaining.Shields / maxHP );
				} else {
					hero.ShowHealthBars( 0.0f, 0.0f );
					hero.SetDesaturated( true );
				}
			}

			recommendedPowerScore.text = loc.T( "tf_recommended_power_score", "power", recommendedScore.ToString( Files.StandardNumberFormat, LocalizationManager.currentCulture ) );
			SubtitleLabel.text = loc.T( node.PrototypeNode.Name );
			DescriptionLabel.text = loc.T( node.PrototypeThreat.Description );
		}
	}

	/// <summary>
	/// Returns null when the status JSON is null or has no non-null entry for charID; otherwise
	/// returns a CharacterStatusData loaded from that entry.
	/// </summary>
	public CharacterStatusData GetCharacterStatus( string charID, Json.Value statusJSON )
	{
		if( !statusJSON.IsNull && statusJSON[ charID ] != null && !statusJSON[ charID ].IsNull ) {
			var csd = new CharacterStatusData();
			csd.Load( statusJSON[ charID ] );
			return csd;
		}
		return null;
	}

	public void OnInformationClicked()
	{
		AffinityWheelPopup.Show();
	}
}
