using Json;

/// <summary>
/// Currency definition, category "Currency". The record names the currency it stands for
/// ("type", one of Currency.AllCurrencies, or a display-only currency such as player XP) and how it
/// is shown: "displayName" and "description" are localization keys, "spriteName" the icon, and
/// "alwaysShowInBattlePreview" keeps it in a battle preview even when the amount is 0.
/// </summary>
public class CurrencyPrototype : Prototype
{
	#region Properties

	public string TypeName { get { return _typeName; } }

	public string SpriteName { get { return _spriteName; } }

	public string DisplayName { get { return _displayName; } }

	public string Description { get { return _description; } }

	public bool AlwaysShowInBattlePreview { get { return _alwaysShowInBattlePreview; } }

	#endregion Properties

	/// <summary>
	/// Looks a currency up by its type name ("HeroPoints") or by its prototype id; the attribute
	/// index maps type names to prototype ids and hands anything else back unchanged. Null when the
	/// ProtoDB has no such currency.
	/// </summary>
	public static CurrencyPrototype GetCurrency(CharacterAttributeIndex index, ProtoDBManager protoDB, string currency)
	{
		if (string.IsNullOrEmpty(currency))
		{
			return null;
		}

		string protoID = index.GetCurrencyProtoIDByType(currency);
		return protoDB.GetPrototype<CurrencyPrototype>(protoID);
	}

	protected override void OnSetup()
	{
		_typeName = _data["type"].AsString;
		_spriteName = _data["spriteName"].AsString;
		_displayName = _data["displayName"].AsString;
		_description = _data["description"].AsString;
		_alwaysShowInBattlePreview = _data["alwaysShowInBattlePreview"].AsBoolean;
	}

	private string _typeName;
	private string _spriteName;
	private string _displayName;
	private string _description;
	private bool _alwaysShowInBattlePreview;
}
