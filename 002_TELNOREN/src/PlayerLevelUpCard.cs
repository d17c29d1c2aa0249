/*
 * One card on the player level-up screen. Setup picks the texture, text, button label and VFX name
 * from the card type, and replaces the button's click handlers when an action is given. It then
 * starts loading the VFX and starts a coroutine that keeps the card hidden for waitTime, scales it
 * in, and shows the VFX if loading has finished. TweenInNumbers and TweenInButton are separate
 * steps called from outside. Teardown stops the coroutine and ends the effect, so it needs _app to
 * still be set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerLevelUpCard : MonoBehaviour
{
	public enum LevelUpCardType
	{
		EnergyRefill,
		MaxEnergyIncrease,
		LevelCapIncrease,
		WatchtowerUnlock
	}

	[SerializeField] private UILabel TextDescription;
	[SerializeField] private UILabel BaseNumberDescription;
	[SerializeField] private UILabel AddedNumberDescription;

	[SerializeField] private SmartUITexture Texture;
	[SerializeField] private UIButton Button;
	[SerializeField] private UILabel ButtonText;

	/// <summary>
	/// Added to the texture's local position when placing the attached effect.
	/// </summary>
	private Vector3 _vfxOffset = new Vector3(0, -75);
	/// <summary>
	/// Stays null for a WatchtowerUnlock card without unlock data, in which case LoadVFX returns
	/// without loading anything.
	/// </summary>
	private string vfxName;
	private VFXBase _cardVfx;
	/// <summary>
	/// Set by OnVfxLoaded; the coroutine shows the effect only if loading finished before its wait
	/// ended.
	/// </summary>
	private bool _cardVfxLoaded;
	private RalveRen _app;
	private LevelUpCardType _cardType;
	private Coroutine _animate;

	public void Setup(RalveRen app, LevelUpCardType cardType, System.Action onClickAction, float waitTime, UnlockableObjectsData.UnlockableObjectEntry unlockData)
	{
		_app = app;
		_cardType = cardType;

		LocalizationManager locManager = _app.GetLocalizationManager();
		switch (_cardType)
		{
			case LevelUpCardType.EnergyRefill:
				Texture.SetTextureName("dc_levelup_image_energyrefill_001");
				TextDescription.text = locManager.T("tf_herolevel_energy_refilled");
				vfxName = "VFX_User_Level_Up_Plus";
				break;
			case LevelUpCardType.MaxEnergyIncrease:
				Texture.SetTextureName("dc_levelup_image_pvecap_001");
				TextDescription.text = locManager.T("tf_herolevel_max_energy_increased");
				vfxName = "VFX_User_Level_Up_Arrows";
				break;
			case LevelUpCardType.LevelCapIncrease:
				Texture.SetTextureName("dc_levelup_image_herocap_001");
				TextDescription.text = locManager.T("tf_herolevel_hero_levelcap_increased");
				ButtonText.text = locManager.T("tf_herolevel_upgrade");
				vfxName = "VFX_User_Level_Up_Arrows";
				break;
			case LevelUpCardType.WatchtowerUnlock:
				if (unlockData != null)
				{
					Texture.SetTextureName(unlockData.Icon);
					TextDescription.text = locManager.T(unlockData.Description);
					ButtonText.text = locManager.T("tf_herolevel_go_now");
					vfxName = unlockData.VfxName;
				}
				break;
		}

		// Without an action, the button keeps whatever handlers it already had.
		if (onClickAction != null)
		{
			Button.onClick.Clear();
			Button.onClick.Add(new EventDelegate(() => onClickAction()));
		}

		LoadVFX();
		_animate = _app.CoroutineRunner.StartCoroutine(PlayAnimations(waitTime));
	}

	private IEnumerator PlayAnimations(float waitTime)
	{
		// A near-instant fade to alpha 0 hides the card during the wait, and a fade back to 1
		// reveals it.
		TweenAlpha.Begin(gameObject, .01f, 0);
		yield return TimeCache.WaitForSeconds(waitTime);
		TweenAlpha.Begin(gameObject, .01f, 1);

		TweenInIcon();

		if (_cardVfxLoaded)
		{
			_cardVfx.gameObject.SetActive(true);
		}
	}

	public void TweenInIcon()
	{
		// Starts at 0.1, grows to 1.2 in 0.1 seconds, then settles to 1 for an overshoot effect.
		transform.localScale = new Vector3(0.1f, 0.1f);
		TweenScale ts = TweenScale.Begin(gameObject, .1f, new Vector3(1.2f, 1.2f));
		ts.AddOnFinished(() => TweenScale.Begin(gameObject, .1f, Vector3.one));
	}

	public void TweenInNumbers()
	{
		// Only the max-energy card shows numbers. The label counts from the soft max returned with
		// argument -1 up to the current one, then shows the gain in green; for example, 60 to 65
		// shows (+5).
		if (_cardType == LevelUpCardType.MaxEnergyIncrease)
		{
			BaseNumberDescription.gameObject.SetActive(true);

			Profile profile = _app.GetProfile();
			long prevMax = profile.GetCurrencySoftMax(Currency.Energy, -1);
			long newMax = profile.GetCurrencySoftMax(Currency.Energy);

			TweenValue tv = TweenValue.Begin(BaseNumberDescription.gameObject, .2f, prevMax, newMax);
			tv.AddOnFinished(() => {
				AddedNumberDescription.gameObject.SetActive(true);
				AddedNumberDescription.text = "[00FF00](+" + (newMax - prevMax).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture) + ")";
			});
		}
	}

	public void TweenInButton()
	{
		// The button appears only when it has click handlers, from Setup's action or from handlers
		// already on it.
		if (Button.onClick.Count > 0)
		{
			Button.gameObject.SetActive(true);
			Button.transform.localScale = new Vector3(0.1f, 0.1f);
			TweenScale ts = TweenScale.Begin(Button.gameObject, .1f, new Vector3(1.2f, 1.2f));
			ts.AddOnFinished(() => TweenScale.Begin(Button.gameObject, .1f, Vector3.one));
		}
	}

	public void Teardown()
	{
		_app.CoroutineRunner.StopCoroutine(_animate);

		UnLoadVFX();
		_app = null;
	}

	void LoadVFX()
	{
		if (string.IsNullOrEmpty(vfxName))
			return;

		_cardVfxLoaded = false;
		VFXManager v = _app.GetVFXManager();
		v.CreateEffect<VFXBase>(vfxName, OnVfxLoaded);
	}

	void UnLoadVFX()
	{
		if (null != _cardVfx)
		{
			_cardVfx.EndEffect();
			_cardVfx = null;
		}

		_cardVfxLoaded = false;
	}

	void OnVfxLoaded(VFXBase v, object param)
	{
		// The callback can arrive after the card is destroyed. The Unity null checks on this and
		// on the texture prevent attaching to a destroyed object.
		if (this == null || v == null || v.gameObject == null || Texture == null)
			return;

		_cardVfx = v;
		_cardVfxLoaded = true;

		AttachVFX(v, Texture);
	}

	void AttachVFX(VFXBase v, UIWidget vfxBase)
	{
		Helpers.MoveVFXToUI(v);
		v.SetAttactmentPoints(null, null);
		v.StartEffect(Vector3.zero, Vector3.zero);

		// Parents the effect to the texture and keeps its particles sorted in front of that
		// widget, so they render over the card.
		v.transform.parent = vfxBase.transform;
		v.transform.localPosition = vfxBase.transform.localPosition + _vfxOffset;

		UIParticleSorter sorter = NGUITools.AddMissingComponent<UIParticleSorter>(v.gameObject);
		sorter.position = UIParticleSorter.Position.InFront;
		sorter.targetToSortOn = vfxBase;
		sorter.continuous = true;
	}
}
