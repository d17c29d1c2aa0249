/*
 * Displays one currency balance as an animated counter, optionally with a "/max" suffix, a
 * recharge countdown and a long-press tooltip. OnEnter receives the prototype and starting amount,
 * and SetAmountWithMax tweens the label toward new values. Update resizes the label and container
 * whenever the label text changes and refreshes the countdown every frame. Start wires the tooltip
 * delegates, reading _rechargableCurrency at that moment to decide whether a countdown line is
 * added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CurrencyContainerController : UIElement
{
	/// <summary>
	/// Passed as the object param of OnEnter.
	/// </summary>
	public class CurrencyContainerParams
	{
		public CurrencyPrototype currencyProto;

		public long amount;

		public bool suppressAnimation;
	}

	public static readonly string UIKey = "rewards.currencyContainer";

	public UIWidget container;

	public UISprite icon;

	public UILabel label;

	public UIWidget bg;

	public UILabel rechargeTimer;

	public LongTouchTooltipInitiator tooltip;

	public UITable table;

	public float tickerUpdateTime = 1f;

	/// <summary>
	/// The change in amount is divided by approximateStepsPerUpdate to get the tween increment,
	/// which minUpdateStep and maxUpdateStep then clamp.
	/// </summary>
	public long approximateStepsPerUpdate = 100L;

	public long minUpdateStep = 1L;

	public long maxUpdateStep = 10L;

	private string _lastText = string.Empty;

	private CurrencyPrototype _currencyProto;

	/// <summary>
	/// Starting value for the next animated tween; SetAmountWithMax updates it on every call.
	/// </summary>
	private long _previousAmount;

	/// <summary>
	/// Stays 0 until SetAmountWithMax receives a nonzero max, so until then the recharge timer
	/// stays hidden for any non-negative balance.
	/// </summary>
	private long _maxAmount;

	private bool _rechargableCurrency;

	private RalveRen _app;

	/// <summary>
	/// Largest width computed so far; Update only lets it grow.
	/// </summary>
	private int _lastWidth;

	private bool _updated;

	private void Start()
	{
		if (this.tooltip != null)
		{
			this.tooltip.tooltipDataDelegate = delegate
			{
				List<string> list = new List<string>();
				list.Add(RalveRen.Instance.GetLocalizationManager().T(this._currencyProto.Description, new string[0]));
				if (this._rechargableCurrency)
				{
					// A blank second line reserves index 1, which the update delegate fills with
					// the recharge time.
					string item = " ";
					list.Add(item);
				}
				return new TooltipData
				{
					iconType = "Currency",
					iconID = this._currencyProto.ProtoID,
					amount = RalveRen.Instance.GetProfile().GetCurrency(this._currencyProto.TypeName),
					title = RalveRen.Instance.GetLocalizationManager().T(this._currencyProto.DisplayName, new string[0]),
					text = list
				};
			};
			this.tooltip.tooltipUpdateDelegate = null;
			if (this._rechargableCurrency)
			{
				this.tooltip.tooltipUpdateDelegate = delegate(TooltipHub tooltipInstance)
				{
					string textContent = " ";
					long currency = RalveRen.Instance.GetProfile().GetCurrency(this._currencyProto.TypeName);
					// At or above the max, the line stays blank.
					if (currency < this._maxAmount)
					{
						int currencyRechargeSeconds = RalveRen.Instance.GetProfile().GetCurrencyRechargeSeconds(this._currencyProto.TypeName);
						textContent = Helpers.PrettyPrintTimeString(currencyRechargeSeconds, false, true, true, true);
					}
					tooltipInstance.SetTextContent(1, textContent);
					tooltipInstance.SetCurrencyCount(currency);
				};
			}
		}
	}

	protected override void OnEnter(int direction, object param)
	{
		// The amount is set with max 0, so no suffix is shown and _maxAmount keeps any earlier
		// value.
		CurrencyContainerController.CurrencyContainerParams currencyContainerParams = param as CurrencyContainerController.CurrencyContainerParams;
		this.SetCurrencyProto(currencyContainerParams.currencyProto);
		this.SetAmount(currencyContainerParams.amount, currencyContainerParams.suppressAnimation);
		this._app = RalveRen.Instance;
		CurrencyRechargeManager currencyRechargeManager = this._app.GetCurrencyRechargeManager();
		if (currencyRechargeManager == null)
		{
			LoggingManager.LogError("RechargeManager is null");
		}
		CurrencyRechargeManager.CurrencyRecharge currencyRecharge;
		CurrencyPrototype currencyProto = currencyContainerParams.currencyProto;
		if (currencyProto != null)
		{
			// The recharge record itself is discarded; only whether one exists matters.
			this._rechargableCurrency = currencyRechargeManager.TryGetRecharge(currencyProto.TypeName, out currencyRecharge);
		}
	}

	protected override void OnExit(int direction)
	{
	}

	public void OnClick()
	{
		// Only these currency types open the store on click; others do nothing.
		if (this._currencyProto.TypeName == Currency.Tempus || this._currencyProto.TypeName == Currency.HeroPoints || this._currencyProto.TypeName == Currency.Energy || this._currencyProto.TypeName == Currency.Stamina || this._currencyProto.TypeName == Currency.AutoResolveTicket)
		{
			this._app.GetTrackingManager().TrackUINavigationEntered("game", "store");
			Reward item = new Reward
			{
				Type = "Currency",
				ID = this._currencyProto.ProtoID,
				Rank = 1
			};
			StoreHub.Show(item);
		}
	}

	public void SetCurrencyProto(CurrencyPrototype currencyProto)
	{
		this._currencyProto = currencyProto;
		if (currencyProto != null && currencyProto.SpriteName != null)
		{
			this.icon.spriteName = currencyProto.SpriteName;
		}
	}

	public void SetAmount(long amount, bool suppressAnimation)
	{
		this.SetAmountWithMax(amount, 0L, suppressAnimation);
	}

	/// <summary>
	/// Estimates text width by summing a fixed value per character: 16, 14, 12 or 10 for digits, 6
	/// for a comma, and 14 for '/' and anything else. Example: "1,000" gives 10 + 6 + 16 + 16 + 16
	/// = 64.
	/// </summary>
	private int calcWidth(string text)
	{
		int width = 0;
		char[] chars = text.ToCharArray();
		for (int i = 0; i < chars.Length; i++)
		{
			char c = chars[i];
			switch (c)
			{
			case '0':
				width += 16;
				break;
			case '1':
				width += 10;
				break;
			case '2':
				width += 14;
				break;
			case '3':
				width += 14;
				break;
			case '4':
				width += 16;
				break;
			case '5':
				width += 14;
				break;
			case '6':
				width += 14;
				break;
			case '7':
				width += 12;
				break;
			case '8':
				width += 16;
				break;
			case '9':
				width += 14;
				break;
			case ',':
				width += 6;
				break;
			case '/':
				width += 14;
				break;
			default:
				width += 14;
				break;
			}
		}
		return width;
	}

	public void Update()
	{
		if (this.label != null && !this.label.text.Equals(this._lastText))
		{
			this._lastText = this.label.text;
			// Width only grows, taking the larger of the new estimate and the previous width.
			this._lastWidth = Mathf.Max(this.calcWidth(this._lastText), this._lastWidth);
			this.label.width = this._lastWidth;
			// The container is the label width plus 53.
			this.container.width = this._lastWidth + 53;
			if (this.table != null)
			{
				this.table.Reposition();
				// _updated records that a reposition has happened, so the fallback below runs only
				// until the first one.
				this._updated = true;
			}
		}
		if (this.rechargeTimer != null && this._rechargableCurrency)
		{
			string text = string.Empty;
			long currency = this._app.GetProfile().GetCurrency(this._currencyProto.TypeName);
			if (currency < this._maxAmount)
			{
				int currencyRechargeSeconds = this._app.GetProfile().GetCurrencyRechargeSeconds(this._currencyProto.TypeName);
				text = Helpers.PrettyPrintTimeString(currencyRechargeSeconds, false, true, true, true);
				this.rechargeTimer.gameObject.SetActive(true);
			}
			else
			{
				this.rechargeTimer.gameObject.SetActive(false);
			}
			this.rechargeTimer.text = text;
		}
		// Makes sure the table is repositioned at least once, even if the label text never
		// changes.
		if (!this._updated && this.table != null)
		{
			this.table.Reposition();
			this._updated = true;
		}
	}

	/// <summary>
	/// A max of 0 means no suffix and leaves _maxAmount unchanged.
	/// </summary>
	public void SetAmountWithMax(long amount, long max, bool suppressAnimation)
	{
		if (this.label != null)
		{
			string text = string.Empty;
			if (max != 0L)
			{
				this._maxAmount = max;
				text = "/" + max.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
			}
			TweenValue tweenValue = null;
			if (suppressAnimation)
			{
				// Suppressed changes start a zero-duration tween that holds the final amount, and
				// the label text is also written directly.
				tweenValue = TweenValue.Begin(this.label.gameObject, 0f, amount, amount, Files.StandardNumberFormat);
				this._previousAmount = amount;
				tweenValue.suffix = text;
				this.label.text = amount.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture) + text;
			}
			else
			{
				tweenValue = TweenValue.Begin(this.label.gameObject, this.tickerUpdateTime, this._previousAmount, amount, Files.StandardNumberFormat);
				tweenValue.suffix = text;
				tweenValue.method = UITweener.Method.QuadOut;
				// Example: going from 500 to 1500 gives 1000 / 100 = 10, kept at 10 by the clamp.
				// Going from 500 to 550 gives 0, which is raised to minUpdateStep 1, as is any
				// decrease.
				long b = (amount - this._previousAmount) / this.approximateStepsPerUpdate;
				tweenValue.increment = Mathf.Min(this.maxUpdateStep, Mathf.Max(b, this.minUpdateStep));
				this._previousAmount = amount;
			}
			if (tweenValue != null && this.table != null)
			{
				// The table is repositioned when the tween ends, since the final text width may
				// differ.
				EventDelegate.Add(tweenValue.onFinished, delegate
				{
					this.table.Reposition();
				});
			}
		}
		if (this.bg != null)
		{
			// Re-anchors the background after the label changes.
			this.bg.ResetAndUpdateAnchors();
		}
	}
}
