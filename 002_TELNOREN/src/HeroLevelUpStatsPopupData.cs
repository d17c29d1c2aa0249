/*
 * Carries level-up values from HeroLevelUpStatsHUB.ShowPopup to the popup: header numbers plus an
 * ordered list of per-stat values before and after. AddData appends in call order, and that order
 * becomes the row order.
 */
using System.Collections.Generic;

/// <summary>
/// statName holds a localization key, which SetData translates.
/// </summary>
public struct LevelUpStatsData
{
	public string statName
	{
		get;
		set;
	}

	public float NextStat
	{
		get;
		set;
	}

	public float PrevStat
	{
		get;
		set;
	}
}
public sealed class HeroLevelUpStatsPopupData : IPopupData
{
	private List<LevelUpStatsData> _items = new List<LevelUpStatsData>();

	private string _characterprotoID;

	/// <summary>
	/// Used by the popup to translate the hero name, the level text and the stat keys.
	/// </summary>
	public LocalizationManager Loc;

	public string HeroName
	{
		get;
		set;
	}

	/// <summary>
	/// Returns the live list rather than a copy.
	/// </summary>
	public List<LevelUpStatsData> Items
	{
		get
		{
			return this._items;
		}
	}

	public int PrevLevel
	{
		get;
		set;
	}

	public int NextLevel
	{
		get;
		set;
	}

	public int PrevPwrLevel
	{
		get;
		set;
	}

	public int NextPwrLevel
	{
		get;
		set;
	}

	public string CharacterProtoID
	{
		get
		{
			return this._characterprotoID;
		}
	}

	public HeroLevelUpStatsPopupData(string characterProtoID)
	{
		this._characterprotoID = characterProtoID;
	}

	public void AddData(string statName, float prevStat, float nextStat)
	{
		this._items.Add(new LevelUpStatsData
		{
			statName = statName,
			NextStat = nextStat,
			PrevStat = prevStat
		});
	}
}
