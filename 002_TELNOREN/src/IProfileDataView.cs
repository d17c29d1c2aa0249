/// <summary>
/// Currency view: it reads value and soft max, updates its display, and attaches to and detaches
/// from its controller.
/// </summary>
public interface IProfileDataView
{
	string GetCurrencyType();

	void GetData(out long currencyValue, out long currencySoftMaxValue);

	void UpdateView(long currencyValue, long currencySoftMaxValue);

	void AttachToController();

	void DetachFromController();
}
