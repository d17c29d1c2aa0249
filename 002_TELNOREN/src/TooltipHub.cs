using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The default long-press tooltip: a title, lines of text, an icon and an amount, placed at the
/// tap and kept between its two origin points. Subclasses show other kinds of data.
/// </summary>
public class TooltipHub : UIElement
{
	public static readonly string UIKey = "tooltip";

	#region Fields

	/// <summary>The background widget; particles are sorted against it.</summary>
	public UIWidget MainWidget;
	public Transform topLevelContainer;
	public Transform topLeftOriginPoint;
	public Transform bottomRightOriginPoint;
	public UILabel titleLabel;
	/// <summary>One label per line of text.</summary>
	public List<UILabel> textLabels = new List<UILabel>();
	public UISprite icon;
	public UILabel amountLabel;

	private Action _onClose;

	#endregion

	public virtual void Awake()
	{
	}

	/// <summary>Fills the tooltip from data and moves it to the tap position.</summary>
	public virtual void Setup(Vector3 tapPosition, TooltipData data, Action onClose)
	{
		_onClose = onClose;

		if (titleLabel != null)
		{
			titleLabel.text = data.title ?? string.Empty;
		}
		for (int i = 0; i < textLabels.Count; i++)
		{
			SetTextContent(i, (data.text != null && i < data.text.Count) ? data.text[i] : string.Empty);
		}
		if (icon != null && !string.IsNullOrEmpty(data.iconID))
		{
			icon.spriteName = data.iconID;
		}
		SetCurrencyCount(data.amount);

		Place(tapPosition);
	}

	/// <summary>Sets line index of the body text; lines beyond the labels are ignored.</summary>
	public void SetTextContent(int index, string text)
	{
		if (index >= 0 && index < textLabels.Count && textLabels[index] != null)
		{
			textLabels[index].text = text;
		}
	}

	public void SetCurrencyCount(long amount)
	{
		if (amountLabel != null)
		{
			amountLabel.text = FrameworkUIHelpers.LocalizePrice(RalveRen.Instance == null ? null : RalveRen.Instance.GetLocalizationManager(), amount);
		}
	}

	/// <summary>Puts the container at the tap, kept inside the box of the two origin points.</summary>
	protected void Place(Vector3 tapPosition)
	{
		if (topLevelContainer == null)
		{
			return;
		}
		Vector3 position = tapPosition;
		if (topLeftOriginPoint != null && bottomRightOriginPoint != null)
		{
			Vector3 topLeft = topLeftOriginPoint.position;
			Vector3 bottomRight = bottomRightOriginPoint.position;
			position.x = Mathf.Clamp(position.x, Mathf.Min(topLeft.x, bottomRight.x), Mathf.Max(topLeft.x, bottomRight.x));
			position.y = Mathf.Clamp(position.y, Mathf.Min(topLeft.y, bottomRight.y), Mathf.Max(topLeft.y, bottomRight.y));
		}
		position.z = 0f;
		topLevelContainer.position = position;
	}

	/// <summary>Called by the initiator after the close was reported, before it removes the tooltip.</summary>
	public virtual void Teardown()
	{
		_onClose = null;
	}

	/// <summary>Asks the initiator to close the tooltip (it tears it down and removes it).</summary>
	public override void Close()
	{
		if (_onClose != null)
		{
			Action onClose = _onClose;
			_onClose = null;
			onClose();
		}
	}
}
