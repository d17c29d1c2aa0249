/// <summary>
/// Store product categories. None is 0, and Count, the last member, is 7.
/// </summary>
public enum StoreProductType
{
	None,
	Social,
	Currency,
	Energy,
	SpecialOffer,
	Packs,
	Special,
	Count
}
