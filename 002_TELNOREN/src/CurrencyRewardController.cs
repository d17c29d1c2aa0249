/*
 * Shows a reward's currency icon and amount, looked up from the currency type, with an "err" label
 * when the prototype is missing.
 */
using UnityEngine;

public class CurrencyRewardController : MonoBehaviour
{
	public UISprite currencyIcon;

	public UILabel currencyAmount;

	public void Init(CharacterAttributeIndex cache, ProtoDBManager protoDB, string currency, int amount)
	{
		CurrencyPrototype currencyProto = CurrencyPrototype.GetCurrency(cache, protoDB, currency);
		DebugUtils.Assert(currencyProto != null, new object[]
		{
			"Unable to find CURRENCY of type ",
			currency
		});
		if (currencyProto != null)
		{
			this.currencyIcon.spriteName = currencyProto.SpriteName;
			// Amounts of 1 or less leave the label empty, so a single unit shows only the icon.
			this.currencyAmount.text = ((amount > 1) ? amount.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture) : string.Empty);
		}
		else
		{
			this.currencyIcon.spriteName = string.Empty;
			this.currencyAmount.text = "err";
		}
	}
}
