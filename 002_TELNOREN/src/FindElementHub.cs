using UnityEngine;
using System;

/// <summary>
/// A find-list card that shows exactly one of three sub-hubs (battle, store or mission) and owns
/// the shared title, description, drop-rate label and notification badge that those sub-hubs fill
/// in. Each Setup method hands the card to its sub-hub, records the owning FindFrameHub and the
/// list index, and activates only the matching sub-hub. Clicks first tell the frame which index was
/// picked, then defer to the active sub-hub. Teardown requires a prior Setup call, since it calls
/// the current element.
/// </summary>
public class FindElementHub : MonoBehaviour
{
	public UILabel title;
	public UILabel description;
	public UILabel percentage;

	public UISprite notificationSprite;
	public UILabel notificationLable;

	public FindStoreElementHub storeHub;
	public FindBattleElementHub battleHub;
	public FindMissionElementHub missionHub;

	public UISprite normalSprite;
	public UISprite hardSprite;
	public UISprite specialSprite;

	private IFindElement _currentElement;
	private FindFrameHub _findFrame;
	protected int _findElementIndexInList;
	private System.Action<FindElementHub> _onExpired;

	public void ClearNotification()
	{
		SetNotificationText(null);
	}

	public void SetNotificationText(string notif)
	{
		// A null or empty string hides both the label and its sprite.
		bool notificationActive = !string.IsNullOrEmpty(notif);

		notificationLable.gameObject.SetActive(notificationActive);
		notificationSprite.gameObject.SetActive(notificationActive);

		if(notificationActive)
		{
			notificationLable.text = notif;
		}
	}

	public void SetNotificationTimeRemaining(LocalizationManager loc, long time)
	{
		// Any nonzero value, negative included, shows the timer.
		bool timerActive = (time != 0);

		notificationLable.gameObject.SetActive(timerActive);
		notificationSprite.gameObject.SetActive(timerActive);
		
		if(timerActive)
		{
			notificationLable.text = TimeHelpers.FormatTimeRemaining(loc, time);
		}
	}

	public void SetTitle(string text)
	{
		title.text = text;
	}

	public void SetDescription(string text)
	{
		description.text = text;
	}

	public void SetPercentage(float percentageFloat, LocalizationManager loc, GlobalConfigManager globalConfig, ColorManager colorManager)
	{
		// Thresholds are tested in ascending order and the first one the value fits under wins: if
		// FindDropRateRare were 5 and FindDropRateLow 20, a value of 12 would show as low;
		// anything above FindDropRateGuaranteed hides the label.
		if (percentageFloat <= globalConfig.FindDropRateRare) 
		{
			percentage.text = loc.T("tf_find_rare");
			ColorConfig cc = colorManager.GetColorByName("find_rare");
			percentage.gradientTop = cc.MainColor;
			percentage.gradientBottom = cc.SubColor;
			percentage.applyGradient = cc.Gradient;
		} 
		else if (percentageFloat <= globalConfig.FindDropRateLow) 
		{
			percentage.text = loc.T("tf_find_low");
			ColorConfig cc = colorManager.GetColorByName("find_low");
			percentage.gradientTop = cc.MainColor;
			percentage.gradientBottom = cc.SubColor;
			percentage.applyGradient = cc.Gradient;
		} 
		else if (percentageFloat <= globalConfig.FindDropRateMed) 
		{
			percentage.text = loc.T("tf_find_med");
			ColorConfig cc = colorManager.GetColorByName("find_med");
			percentage.gradientTop = cc.MainColor;
			percentage.gradientBottom = cc.SubColor;
			percentage.applyGradient = cc.Gradient;
		} 
		else if (percentageFloat <= globalConfig.FindDropRateHigh) 
		{
			percentage.text = loc.T("tf_find_high");
			ColorConfig cc = colorManager.GetColorByName("find_high");
			percentage.gradientTop = cc.MainColor;
			percentage.gradientBottom = cc.SubColor;
			percentage.applyGradient = cc.Gradient;
		} 
		else if (percentageFloat <= globalConfig.FindDropRateGuaranteed) 
		{
			percentage.text = loc.T("tf_find_guaranteed");
			ColorConfig cc = colorManager.GetColorByName("find_guaranteed");
			percentage.gradientTop = cc.MainColor;
			percentage.gradientBottom = cc.SubColor;
			percentage.applyGradient = cc.Gradient;
		} 
		else 
		{
			percentage.gameObject.SetActive(false);
		}
	}

	public void Setup(System.Action<FindElementHub> onExpired)
	{
		_onExpired = onExpired;
	}

	/// <summary>
	/// Clears the callback before invoking it, so expiry is reported at most once, even if the
	/// handler re-enters.
	/// </summary>
	private void OnElementExpired()
	{
		if(_onExpired != null)
		{
			System.Action<FindElementHub> evt = _onExpired;
			_onExpired = null;
			evt(this);
		}
	}

	public void SetupBattle(FindFrameHub hub, int index, UserFindBattleData battleData)
	{
		// The sub-hub's Setup runs before _findFrame is set here, so it must not need the frame.
		battleHub.Setup(this, battleData, OnElementExpired);
		SetCurrentFindElement(battleHub, index);
		_findFrame = hub;

		bool isNormal = (battleData.mode == DifficultyMode.Normal);
		normalSprite.gameObject.SetActive(isNormal);
		hardSprite.gameObject.SetActive(!isNormal);
	}

	public void SetupStore(FindFrameHub hub, int index, UserFindStoreData storeData)
	{
		storeHub.Setup(this, storeData);

		// Randomized store offers show the special sprite instead of the normal one.
		normalSprite.gameObject.SetActive(!storeData.offer.randomized);
		hardSprite.gameObject.SetActive(false);
		specialSprite.gameObject.SetActive(storeData.offer.randomized);

		SetCurrentFindElement(storeHub, index);
		_findFrame = hub;
	}

	public void SetupMission(FindFrameHub hub, int index, UserFindMissionData missionData)
	{
		missionHub.Setup(this, missionData);
		SetCurrentFindElement(missionHub, index);
		_findFrame = hub;
	}

	public void Teardown()
	{
		_currentElement.Teardown();
		_currentElement = null;
	}

	private void SetCurrentFindElement(IFindElement elem, int index)
	{
		_currentElement = elem;
		_findElementIndexInList = index;

		battleHub.gameObject.SetActive( _currentElement == battleHub );
		storeHub.gameObject.SetActive( _currentElement == storeHub );
		missionHub.gameObject.SetActive( _currentElement == missionHub );
		// The drop-rate label is shown only for battle cards.
		percentage.gameObject.SetActive( _currentElement == battleHub );
	}

	public void OnClick()
	{
		// activate last clicked element
		_findFrame.UpdateFindData( _findElementIndexInList );
		// handles the click event on the hubelement
		_currentElement.OnElementClick();
	}
}
