/*
 * Popup that presents a hero's level-up: the name, the old and new level, the old and new power,
 * and one row per base stat with its value before and after. ShowPopup gathers all of these values
 * from HeroStatsUC into a HeroLevelUpStatsPopupData and queues it with the PopupManager. Setup
 * receives that data, queues a "StatWindowShownAfterLevelUp" event and starts SetData. SetData
 * fills the header, animates the new power up from 0, and then adds the stat rows one at a time,
 * half a second apart. Each row is cloned from statDescTemplate into statTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeroLevelUpStatsHUB : PopupBehaviour
{
	[SerializeField]
	private UILabel heroName;

	[SerializeField]
	private UITable statTable;

	[SerializeField]
	private UILabel prevLevel;

	[SerializeField]
	private UILabel nextLevel;

	[SerializeField]
	private UILabel prevPwrLevel;

	[SerializeField]
	private UILabel nextPwrLevel;

	[SerializeField]
	private GameObject statDescTemplate;

	/// <summary>
	/// Applied to rows 0, 2, 4 and so on, to alternate the look of the rows.
	/// </summary>
	[SerializeField]
	private string alternativeSprite = "graphcolor2_heroprofile_001";

	private HeroLevelUpStatsPopupData _data;

	private static readonly string UIKey = "hero.profileV2.levelup.stats";

	/// <summary>
	/// For each stat prototype in order, the base value is computed at both levels. Power is
	/// computed the same way. The call returns whatever QueuePopup returns, and onClosed is passed
	/// straight through.
	/// </summary>
	public static string ShowPopup(HeroStatsUC ct, LocalizationManager loc, string characterProtoID, int prevLevel, int nextLevel, Action onClosed, IProfile profile)
	{
		HeroLevelUpStatsPopupData heroLevelUpStatsPopupData = new HeroLevelUpStatsPopupData(characterProtoID);
		heroLevelUpStatsPopupData.HeroName = ct.GetHeroName(characterProtoID, profile);
		heroLevelUpStatsPopupData.Loc = loc;
		heroLevelUpStatsPopupData.PrevLevel = prevLevel;
		heroLevelUpStatsPopupData.NextLevel = nextLevel;
		heroLevelUpStatsPopupData.PrevPwrLevel = ct.GetHeroPower(characterProtoID, prevLevel, profile);
		heroLevelUpStatsPopupData.NextPwrLevel = ct.GetHeroPower(characterProtoID, nextLevel, profile);
		List<StatPrototype> statPrototypes = ct.GetStatPrototypes();
		for (int i = 0; i < statPrototypes.Count; i++)
		{
			float prevStat = ct.GetBaseStatValueForLevel(statPrototypes[i], characterProtoID, prevLevel, profile);
			float nextStat = ct.GetBaseStatValueForLevel(statPrototypes[i], characterProtoID, nextLevel, profile);
			heroLevelUpStatsPopupData.AddData(statPrototypes[i].Abbreviation, prevStat, nextStat);
		}
		return RalveRen.Instance.GetPopupManager().QueuePopup(HeroLevelUpStatsHUB.UIKey, heroLevelUpStatsPopupData, 143, 10, onClosed, false, null, false);
	}

	protected override void Setup(IPopupData data, bool permanent)
	{
		base.Setup(data, permanent);
		// Any other popup data type gives null here; that case is logged and no rows are built.
		this._data = (data as HeroLevelUpStatsPopupData);
		// The event is queued before the data check, so it fires even when the data is invalid.
		RalveRen.Instance.GetEventManager().QueueEvent(new ObjectEvent("StatWindowShownAfterLevelUp", null));
		if (this._data != null)
		{
			base.StartCoroutine(this.SetData());
		}
		else
		{
			Debug.LogError("Invalid data type " + ((data != null) ? data.GetType().ToString() : "<null>") + " passed to " + base.GetType().Name);
		}
	}

	protected override void Teardown()
	{
		base.Teardown();
	}

	private IEnumerator SetData()
	{
		this.heroName.text = this._data.Loc.T(this._data.HeroName, new string[0]);
		this.prevLevel.text = this._data.Loc.T("tf_herolevel_levelbar", new string[]
		{
			"value",
			this._data.PrevLevel.ToString()
		});
		this.nextLevel.text = this._data.Loc.T("tf_herolevel_levelbar", new string[]
		{
			"value",
			this._data.NextLevel.ToString()
		});
		this.prevPwrLevel.text = this._data.PrevPwrLevel.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
		// The new power starts at "0", and TweenValue counts it up to NextPwrLevel over 0.5
		// seconds.
		this.nextPwrLevel.text = "0";
		TweenValue.Begin(this.nextPwrLevel.gameObject, 0.5f, 0f, (float)this._data.NextPwrLevel, Files.StandardNumberFormat);
		for (int i = 0; i < this._data.Items.Count; i++)
		{
			LevelUpStatsData item = this._data.Items[i];
			this.SetupStatDesc(this._data.Loc.T(item.statName, new string[0]), item.PrevStat, item.NextStat, i % 2 == 0);
			// The table is repositioned after each row so the rows lay out as they appear.
			this.statTable.Reposition();
			// Only the first five rows play the sound. With 8 stats there are 8 rows and 5 sounds,
			// roughly 4 seconds in all.
			if (i < 5)
			{
				RalveRen.Instance.GetUISoundManager().PlaySound("NodeInfoPanel", 0f, null);
			}
			// The wait follows every row, the last one included.
			yield return TimeCache.WaitForSeconds(0.5f);
		}
		yield break;
	}

	private void SetupStatDesc(string statNameLocalized, float prevStat, float nextStat, bool useAlternativeLayout)
	{
		// The clone is parented with worldPositionStays false so it takes the table's local space.
		// It is activated explicitly at the end.
		GameObject statDescRow = UnityEngine.Object.Instantiate<GameObject>(this.statDescTemplate);
		statDescRow.transform.SetParent(this.statTable.transform, false);
		this.SetText(statDescRow, "StatName", statNameLocalized);
		this.SetText(statDescRow, "StatPrev", prevStat.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
		this.SetText(statDescRow, "StatNext", nextStat.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture));
		if (useAlternativeLayout)
		{
			this.SetSprite(statDescRow, "StatsValue", this.alternativeSprite);
		}
		statDescRow.gameObject.SetActive(true);
	}

	/// <summary>
	/// Finds a named child's UILabel and sets its text, logging a warning at whichever step
	/// (object, child, label) is missing.
	/// </summary>
	private void SetText(GameObject gob, string childName, string textLocalized)
	{
		if (gob != null)
		{
			Transform child = gob.transform.FindChild(childName);
			if (child != null)
			{
				UILabel label = child.GetComponent<UILabel>();
				if (label != null)
				{
					label.text = textLocalized;
				}
				else
				{
					LoggingManager.LogWarning(string.Format("HeroLevelUpStatsHUB(SetText): No label find on this gameObject {1}", childName, gob.name));
				}
			}
			else
			{
				LoggingManager.LogWarning(string.Format("HeroLevelUpStatsHUB (SetText): No child find with the name {0} under this gameObject {1}", childName, gob.name));
			}
		}
		else
		{
			LoggingManager.LogWarning("HeroLevelUpStatsHUB (SetText): The parent gameObject is null");
		}
	}

	/// <summary>
	/// Same lookup as the string overload, but the label counts up from 0 to value over 0.5
	/// seconds.
	/// </summary>
	private void SetText(GameObject gob, string childName, float value)
	{
		if (gob != null)
		{
			Transform child = gob.transform.FindChild(childName);
			if (child != null)
			{
				UILabel label = child.GetComponent<UILabel>();
				if (label != null)
				{
					label.text = "0";
					TweenValue.Begin(label.gameObject, 0.5f, 0f, value, Files.StandardNumberFormat);
				}
				else
				{
					LoggingManager.LogWarning(string.Format("HeroLevelUpStatsHUB(SetText): No label find on this gameObject {1}", childName, gob.name));
				}
			}
			else
			{
				LoggingManager.LogWarning(string.Format("HeroLevelUpStatsHUB (SetText): No child find with the name {0} under this gameObject {1}", childName, gob.name));
			}
		}
		else
		{
			LoggingManager.LogWarning("HeroLevelUpStatsHUB (SetText): The parent gameObject is null");
		}
	}

	/// <summary>
	/// Same lookup chain as SetText, but it sets a UISprite's sprite name.
	/// </summary>
	private void SetSprite(GameObject gob, string childName, string spriteName)
	{
		if (gob != null)
		{
			Transform child = gob.transform.FindChild(childName);
			if (child != null)
			{
				UISprite sprite = child.GetComponent<UISprite>();
				if (sprite != null)
				{
					sprite.spriteName = spriteName;
				}
				else
				{
					LoggingManager.LogWarning(string.Format("HeroLevelUpStatsHUB(SetText): No sprite find on this gameObject {1}", childName, gob.name));
				}
			}
			else
			{
				LoggingManager.LogWarning(string.Format("HeroLevelUpStatsHUB (SetText): No child find with the name {0} under this gameObject {1}", childName, gob.name));
			}
		}
		else
		{
			LoggingManager.LogWarning("HeroLevelUpStatsHUB (SetText): The parent gameObject is null");
		}
	}
}
