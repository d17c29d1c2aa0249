/*
 * Settings for the amount popup. They hold texts, the OK callback, a callback receiving the chosen
 * amount, the X button flag, the upper limit and per-unit costs. The hub multiplies each cost by
 * the chosen amount. ToString lists the texts and the limit.
 */
using System;
using System.Collections.Generic;

public class SpeedForceAmountPopupData : IPopupData
{
    public string title = string.Empty;
    public string content = string.Empty;
    public string buttonLabel = string.Empty;
    public Action<PopupBehaviour> onClickButton = null;
	public Action<int> amountUpdateFnc = null;
    public bool showXButton = true;
	public int maxAmount = 1;
	public List<Currency> costs = new List<Currency>();

    public override string ToString()
    {
        return string.Format("[SpeedForceAmountPopupData title={0}, content={1}, buttonLabel={2}, maxAmount={3}]",
            this.title, this.content, this.buttonLabel, this.maxAmount);
    }
}
