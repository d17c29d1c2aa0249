/// <summary>
/// An amount of one currency: the currency's type name (the key used in costs, in the profile's
/// wallet and in server requests) and a value. Each currency also has a prototype id, the id of its
/// CurrencyPrototype and of the rewards that grant it ("proto_currency_" and the lowercased name).
/// </summary>
public class Currency
{
	#region Currency names

	public static readonly string Matter = "Matter";
	public static readonly string Antimatter = "Antimatter";
	public static readonly string Tempus = "Tempus";
	public static readonly string HeroPoints = "HeroPoints";
	public static readonly string Triumph = "Triumph";
	public static readonly string Energy = "Energy";
	public static readonly string Stamina = "Stamina";
	public static readonly string PvP = "PvP";
	public static readonly string AscensionPoints = "AscensionPoints";
	public static readonly string AutoResolveTicket = "AutoResolveTicket";
	public static readonly string VictoryPoints = "VictoryPoints";
	public static readonly string PowerCharge = "PowerCharge";
	public static readonly string Alliance = "Alliance";

	/// <summary>
	/// Every currency, in the order costs list them.
	/// </summary>
	public static readonly string[] AllCurrencies = new string[]
	{
		Matter, Antimatter, Tempus, HeroPoints, Triumph, Energy, Stamina,
		PvP, AscensionPoints, AutoResolveTicket, VictoryPoints, PowerCharge, Alliance
	};

	#endregion Currency names

	#region Currency prototype ids

	public static readonly string MatterProto = ProtoIdFor(Matter);
	public static readonly string AntimatterProto = ProtoIdFor(Antimatter);
	public static readonly string TempusProto = ProtoIdFor(Tempus);
	public static readonly string HeroPointsProto = ProtoIdFor(HeroPoints);
	public static readonly string TriumphProto = ProtoIdFor(Triumph);
	public static readonly string EnergyProto = ProtoIdFor(Energy);
	public static readonly string StaminaProto = ProtoIdFor(Stamina);
	public static readonly string PvPProto = ProtoIdFor(PvP);
	public static readonly string AscensionPointsProto = ProtoIdFor(AscensionPoints);
	public static readonly string AutoResolveTicketProto = ProtoIdFor(AutoResolveTicket);
	public static readonly string VictoryPointsProto = ProtoIdFor(VictoryPoints);
	public static readonly string PowerChargeProto = ProtoIdFor(PowerCharge);
	public static readonly string AllianceProto = ProtoIdFor(Alliance);

	/// <summary>
	/// ProtoDB ids are lowercase, so e.g. "HeroPoints" has the prototype "proto_currency_heropoints".
	/// </summary>
	private static string ProtoIdFor(string currencyName)
	{
		return "proto_currency_" + currencyName.ToLowerInvariant();
	}

	#endregion Currency prototype ids

	private string _type;
	private int _value;

	/// <summary>
	/// Amounts are ints; a value outside the int range is a data error and throws an
	/// OverflowException.
	/// </summary>
	public Currency(string type, long value)
	{
		_type = type;
		_value = checked((int)value);
	}

	#region Properties

	/// <summary>
	/// The currency name, one of AllCurrencies.
	/// </summary>
	public string Type { get { return _type; } }

	public int Value { get { return _value; } }

	#endregion Properties

	public override string ToString()
	{
		return _type + ":" + _value;
	}
}
