/*
 * Holds the pre-battle view of one battle, built from a JSON object: ID and state strings, a
 * recommended power score, wave boss IDs, encounters as arrays of enemy IDs, loaded enemy
 * characters, per-enemy reward buckets and three reward lists. Setup must run before anything is
 * read, and it clears and refills every collection, so calling it again replaces the earlier
 * content. The lookup methods match string IDs against the ID property of the loaded enemies.
 * Teardown hands enemies and potential rewards to their own Teardown calls before dropping them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattlePreviewInstance
{
	private string _battleId;
	private string _conquestStateId;
	private string _scriptedBattle;
	private string _battleState;
	private int _recommendedPowerScore;
	private List<string> _waveBosses = new List<string>();
	/// <summary>
	/// Each entry is one encounter's array of enemy IDs; GetEncounterCharacters turns an entry into
	/// CharacterInstance objects.
	/// </summary>
	private List<string[]> _encounters = new List<string[]>();
	private List<CharacterInstance> _enemies = new List<CharacterInstance>();
	/// <summary>
	/// One entry per key of the PotentialRewards JSON object, found by enemy ID in
	/// GetPotentialRewardsForEnemyById.
	/// </summary>
	private List<EnemyPotentialRewards> _potentialRewards = new List<EnemyPotentialRewards>();
	private List<Reward> _battleRewards = new List<Reward>();
	private List<Reward> _captureRewads = new List<Reward>();
	private List<Reward> _firstTimeRewards = new List<Reward>();

	public string BattleId
	{
		get
		{
			return _battleId;
		}
	}

	public string ConquestStateId
	{
		get
		{
			return _conquestStateId;
		}
	}

	public string ScriptedBattle
	{
		get
		{
			return _scriptedBattle;
		}
	}

	public string BattleState
	{
		get
		{
			return _battleState;
		}
	}

	public List<string> WaveBosses
	{
		get
		{
			return _waveBosses;
		}
	}

	public List<string[]> Encounters
	{
		get
		{
			return _encounters;
		}
	}

	public List<CharacterInstance> Enemies
	{
		get
		{
			return _enemies;
		}
	}

	public List<EnemyPotentialRewards> PotentialRewards
	{
		get
		{
			return _potentialRewards;
		}
	}

	public List<Reward> BattleRewards
	{
		get
		{
			return _battleRewards;
		}
	}

	public List<Reward> FirstTimeRewards
	{
		get
		{
			return _firstTimeRewards;
		}
	}

	public List<Reward> CaptureRewards
	{
		get
		{
			return _captureRewads;
		}
	}

	public string Boss
	{
		get
		{
			// Treats the last wave boss ID as the battle boss; with an empty list the index is -1
			// and the List indexer throws ArgumentOutOfRangeException, so Setup must have filled
			// WaveBosses.
			return _waveBosses[_waveBosses.Count - 1];
		}
	}

	public void Setup(RalveRen app, Json.Value json)
	{
		_battleId = json["BattleId"].AsString;
		_conquestStateId = json["ConquestStateId"].AsString;
		_scriptedBattle = json["ScriptedBattle"].AsString;
		_battleState = json["BattleState"].AsString;
		_recommendedPowerScore = json["RecommendedPowerScore"].AsInt;
		_waveBosses.Clear();
		json["WaveBosses"].ForeachArray(delegate(int index, Json.Value value)
		{
			_waveBosses.Add(value.AsString);
		});
		_encounters.Clear();
		json["Encounters"].ForeachArray(delegate(int index, Json.Value value)
		{
			string[] item = Json.Converter.AsStringArray(value);
			_encounters.Add(item);
		});
		// The managers are fetched once here and captured by the enemy delegate below, not fetched
		// again for each array element.
		AssetManager assetManager = app.GetAssetManager();
		ProtoDBManager protoDB = app.GetProtoDB();
		GlobalConfigManager globalConfigs = app.GetGlobalConfig();
		CharacterAttributeIndex characterIndex = app.GetCharacterAttributeIndex();
		ProgressionDataManager progressionManager = app.GetProgressionDataManager();
		_enemies.Clear();
		json["Enemies"].ForeachArray(delegate(int index, Json.Value value)
		{
			// Each enemy gets a fresh CharacterInstance, handed the managers by Setup and then
			// filled from its JSON element by Load.
			CharacterInstance characterInstance = new CharacterInstance();
			characterInstance.Setup(assetManager, protoDB, globalConfigs);
			characterInstance.Load(characterIndex, value, progressionManager);
			_enemies.Add(characterInstance);
		});
		_potentialRewards.Clear();
		// PotentialRewards is read as an object, not an array: each key becomes the EnemyId of one
		// EnemyPotentialRewards and its value supplies the bucket data.
		json["PotentialRewards"].ForeachObject(delegate(string key, Json.Value value)
		{
			EnemyPotentialRewards enemyPotentialRewards = new EnemyPotentialRewards();
			enemyPotentialRewards.Setup(key, value);
			_potentialRewards.Add(enemyPotentialRewards);
		});
		_battleRewards.Clear();
		// The three reward lists share one pattern: each array element becomes a Reward through
		// RewardFactory.CreateFromJson.
		json["BattleRewards"].ForeachArray(delegate(int i, Json.Value value)
		{
			Reward item = RewardFactory.CreateFromJson(value);
			_battleRewards.Add(item);
		});
		_captureRewads.Clear();
		json["CaptureRewards"].ForeachArray(delegate(int index, Json.Value value)
		{
			Reward item = RewardFactory.CreateFromJson(value);
			_captureRewads.Add(item);
		});
		_firstTimeRewards.Clear();
		json["FirstTimeRewards"].ForeachArray(delegate(int index, Json.Value value)
		{
			Reward item = RewardFactory.CreateFromJson(value);
			_firstTimeRewards.Add(item);
		});
	}

	/// <summary>
	/// Enemies and potential rewards run their own Teardown before their lists are cleared, so each
	/// object releases its state before this instance drops the reference.
	/// </summary>
	public void Teardown()
	{
		_battleRewards.Clear();
		_potentialRewards.ForEach(delegate(EnemyPotentialRewards x)
		{
			x.Teardown();
		});
		_potentialRewards.Clear();
		_enemies.ForEach(delegate(CharacterInstance x)
		{
			x.Teardown();
		});
		_enemies.Clear();
		_waveBosses.Clear();
	}

	public CharacterInstance GetEnemyById(string id)
	{
		// Linear search that returns the first enemy whose ID equals id, or null when none
		// matches.
		CharacterInstance characterInstance = _enemies.Find(delegate(CharacterInstance x)
		{
			return x.ID == id;
		});
		return characterInstance;
	}

	public List<CharacterInstance> GetWaveBosses()
	{
		// Results follow _enemies order, not wave order, and boss IDs with no loaded enemy are
		// skipped; for example WaveBosses [b1, b2] with enemies [b2, x, b1] gives [b2, b1].
		List<CharacterInstance> result = _enemies.FindAll(delegate(CharacterInstance x)
		{
			return _waveBosses.Contains(x.ID);
		});
		return result;
	}

	public List<CharacterInstance> GetEncounterCharacters(int encounterIndex)
	{
		// encounterIndex must lie within Encounters, or the List indexer throws.
		string[] encounter = _encounters[encounterIndex];
		List<CharacterInstance> result = _enemies.FindAll(delegate(CharacterInstance x)
		{
			// The test runs per enemy, so results follow _enemies order and encounter IDs with no
			// loaded enemy drop out.
			return Array.IndexOf(encounter, x.ID) >= 0;
		});
		return result;
	}

	public EnemyPotentialRewards GetPotentialRewardsForEnemyById(string id)
	{
		// Returns the first match by EnemyId, or null when that enemy had no key in
		// PotentialRewards.
		EnemyPotentialRewards enemyPotentialRewards = _potentialRewards.Find(delegate(EnemyPotentialRewards x)
		{
			return x.EnemyId == id;
		});
		return enemyPotentialRewards;
	}

	public int GetRecommendedPowerScore()
	{
		return _recommendedPowerScore;
	}

	/// <summary>
	/// Reward buckets for one enemy: each bucket name maps to the rewards listed under that
	/// bucket's "rewards" field.
	/// </summary>
	public class EnemyPotentialRewards
	{
		private string _enemyId;
		private Dictionary<string, List<Reward>> _bucketRewards;

		public string EnemyId
		{
			get
			{
				return _enemyId;
			}
		}

		public Dictionary<string, List<Reward>> BucketRewards
		{
			get
			{
				return _bucketRewards;
			}
		}

		public void Setup(string enemyId, Json.Value data)
		{
			_enemyId = enemyId;
			// A new dictionary on each Setup call, so a repeated Setup does not merge with earlier
			// buckets.
			_bucketRewards = new Dictionary<string, List<Reward>>();
			data.ForeachObject(delegate(string bucket, Json.Value value)
			{
				Json.Value rewardsJson = value["rewards"];
				List<Reward> rewards = Json.Converter.AsObjectList(rewardsJson, RewardFactory.CreateFromJson);
				// Dictionary.Add throws ArgumentException if the same bucket name is added twice.
				_bucketRewards.Add(bucket, rewards);
			});
		}

		public void Teardown()
		{
			_enemyId = null;
			// The null check lets Teardown run before Setup, or a second time, without touching a
			// dictionary.
			if (_bucketRewards != null)
			{
				_bucketRewards.Clear();
				_bucketRewards = null;
			}
		}
	}
}
