/*
 * Popup for choosing a quantity between 1 and maxAmount, with single-step and five-step buttons.
 * Setup starts the amount at the maximum. Every button change clamps it, refreshes the label,
 * disables the buttons at either limit and rescales the cost displays. SpeedForce reports the
 * amount and Cancel reports 0 through the same callback, and both then close the popup.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class SpeedForceAmountPopupHub : PopupBehaviour
{
	public static readonly string UIKey = "popup.ui.speedforceamount";

    [SerializeField] private UILabel title;
    [SerializeField] private UILabel content;
	[SerializeField] private GameObject okbutton;
    [SerializeField] private UILabel buttonLabel;
	[SerializeField] private GameObject closeButton;
	[SerializeField] private List<CurrencyButton> costs = new List<CurrencyButton>();
	[SerializeField] private UIButton nextButton;
	[SerializeField] private UIButton doubleNextButton;
	[SerializeField] private UIButton prevButton;
	[SerializeField] private UIButton doublePrevButton;
	[SerializeField] private UILabel amountText;

	/// <summary>
	/// Step size of the double buttons, shared by all instances.
	/// </summary>
	private static int doubleAmount = 5;
    
	private int currentAmount;
	private SpeedForceAmountPopupData data;

    protected override void Setup(IPopupData _data, bool permanent)
    {
        base.Setup(_data, permanent);

        var data = _data as SpeedForceAmountPopupData;
		this.data = data;
		
        if (data != null)
        {	
			title.text = data.title ?? string.Empty;
            content.text = data.content ?? string.Empty;
            buttonLabel.text = data.buttonLabel ?? string.Empty;
			currentAmount = data.maxAmount;
			amountText.text = currentAmount.ToString();

			UpdateButtonsStates();
        }
        else
        {
            LoggingManager.LogError("Invalid data type " + (_data == null ? "<null>" : _data.GetType().ToString()) + " passed to " + this.GetType().Name);
        }

        // The close button is shown only when valid data arrived.
        closeButton.SetActive(data == null ? false : true);
    }

    public void OnClickButton()
    {
        if (data != null && data.onClickButton != null)
        {
            data.onClickButton(this);
        }
    }
    
    protected override void OnEnterWithLayer(int direction, object param, int layerIndex)
    {
        base.OnEnterWithLayer(direction, param, layerIndex);
        if (RalveRen.Instance != null && RalveRen.Instance.GetUISoundManager() != null)
        {
            RalveRen.Instance.GetUISoundManager().PlaySound("PopUp");
        }
    }

	public void Next()
	{
		currentAmount++;
		// The clamp keeps the range. For example, with maxAmount 12 at 12, DoublePrev gives 7,
		// then 2, then -3, which is clamped to 1.
		currentAmount = Mathf.Clamp(currentAmount, 1, data.maxAmount);

		UpdateButtonsStates();
	}

	public void Prev()
	{
		currentAmount--;
		currentAmount = Mathf.Clamp(currentAmount, 1, data.maxAmount);

		UpdateButtonsStates();
	}

	public void DoublePrev()
	{
		currentAmount -= doubleAmount;
		currentAmount = Mathf.Clamp(currentAmount, 1, data.maxAmount);

		UpdateButtonsStates();
	}

	public void DoubleNext()
	{
		currentAmount += doubleAmount;
		currentAmount = Mathf.Clamp(currentAmount, 1, data.maxAmount);

		UpdateButtonsStates();
	}

	private void UpdateButtonsStates()
	{
		amountText.text = currentAmount.ToString();
		nextButton.isEnabled = currentAmount < data.maxAmount;
		doubleNextButton.isEnabled = currentAmount < data.maxAmount;
		prevButton.isEnabled = currentAmount > 1;
		doublePrevButton.isEnabled = currentAmount > 1;
		
		// Each cost button shows its unit cost times the amount, so 50 per unit at 7 becomes 350.
		// Costs beyond the available buttons are skipped.
		for (int i = 0; i < data.costs.Count; i++)
		{
			if (costs.Count <= i)
				break;

			var cost = new Currency(data.costs[i].Type, data.costs[i].Value * currentAmount);
            costs[i].UpdateCurrency(new List<Currency>() { cost });
		}
	}

	public void SpeedForce()
	{
		if (data.amountUpdateFnc != null)
			data.amountUpdateFnc(currentAmount);

		Close();
	}

	/// <summary>
	/// Reports 0 so the caller can tell a cancel from a choice, since a chosen amount is never
	/// below 1.
	/// </summary>
	public void Cancel()
	{
		if (data.amountUpdateFnc != null)
			data.amountUpdateFnc(0);

		Close();
	}
}
