/*
 * Keeps a table of named costs, each a set of amounts in up to thirteen currencies, and answers
 * lookups against it. Setup must run before ReloadData, because ReloadData loads the costs file
 * through the asset manager that Setup stores. When the load completes, the callback rebuilds the
 * table and sets IsLoaded. GetCost, GetSingleCost and GetMaxSingleCost return false until then, or
 * for an unknown id. In each Cost, an amount of -1 marks a currency that cost does not use, and
 * every list builder and MakeFree skip those entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CostManager
{
	/// <summary>
	/// Cost id to its parsed Cost. It is emptied and refilled only after a file parses
	/// successfully.
	/// </summary>
	Dictionary<string, Cost> _costs;
	AssetManager _assetManager;

	#region Properties
	/// <summary>
	/// Becomes true after the first successful parse and is not set back to false by anything here,
	/// including Teardown.
	/// </summary>
	public bool IsLoaded { get; private set; }
	#endregion Properties
	public CostManager()
	{
		_costs = new Dictionary<string, Cost>();

		IsLoaded = false;
	}

	#region Public
	public void Setup(RalveRen app)
	{
		_assetManager = app.GetDataManager();
	}

	public void Teardown()
	{
		_assetManager = null;
	}

	public bool GetCost(string id, out Cost cost)
	{
		bool success = _costs.TryGetValue(id, out cost);
		return success;
	}

	/// <summary>
	/// Clears outCosts even when the id is missing, so a false return leaves it empty. On a hit it
	/// appends one entry per used currency in a fixed order, zeros included. For example, Matter 0,
	/// Tempus 20 and the rest -1 gives [Matter 0, Tempus 20].
	/// </summary>
	public bool GetCost(string id, List<Currency> outCosts)
	{
		outCosts.Clear();
		Cost cost;
		bool success = _costs.TryGetValue(id, out cost);
		if (success)
		{
			// Reserves room for every currency up front, so the adds below do not grow the list.
			outCosts.Capacity = Currency.AllCurrencies.Length;

			if( cost.Matter > -1 )
				outCosts.Add( new Currency( Currency.Matter, cost.Matter ) );
			if( cost.Antimatter > -1 )
				outCosts.Add( new Currency( Currency.Antimatter, cost.Antimatter ) );
			if( cost.Tempus > -1 )
				outCosts.Add( new Currency( Currency.Tempus, cost.Tempus ) );
			if( cost.HeroPoints > -1 )
				outCosts.Add( new Currency( Currency.HeroPoints, cost.HeroPoints ) );
			if( cost.Triumph > -1 )
				outCosts.Add( new Currency( Currency.Triumph, cost.Triumph ) );
			if( cost.Energy > -1 )
				outCosts.Add( new Currency( Currency.Energy, cost.Energy ) );
			if( cost.Stamina > -1 )
				outCosts.Add( new Currency( Currency.Stamina, cost.Stamina ) );
			if( cost.PvP > -1 )
				outCosts.Add( new Currency( Currency.PvP, cost.PvP ) );
			if( cost.AscensionPoints > -1 )
				outCosts.Add( new Currency( Currency.AscensionPoints, cost.AscensionPoints ) );
			if( cost.AutoResolveTicket > -1 )
				outCosts.Add( new Currency( Currency.AutoResolveTicket, cost.AutoResolveTicket ) );
			if( cost.VictoryPoints > -1 )
				outCosts.Add( new Currency( Currency.VictoryPoints, cost.VictoryPoints ) );
			if( cost.PowerCharge > -1 )
				outCosts.Add( new Currency( Currency.PowerCharge, cost.PowerCharge ) );
			if( cost.Alliance > -1 )
				outCosts.Add( new Currency( Currency.Alliance, cost.Alliance ) );
		}
		return success;
	}

	/// <summary>
	/// outCost is left as passed in when the id is missing. An unused currency comes back with
	/// value -1, and an unrecognised type trips the indexer's assert and comes back as 0.
	/// </summary>
	public bool GetSingleCost(string id, string type, ref Currency outCost)
	{
		Cost cost;
		bool success = _costs.TryGetValue(id, out cost);
		if (success)
		{
			outCost = new Currency(type, cost[type]);
		}
		return success;
	}

	/// <summary>
	/// Scans the currencies with a strict greater-than, so on a tie the one checked first wins.
	/// Note that Stamina is checked before Energy here. Matter 50, Tempus 50 gives Matter 50;
	/// adding Energy 80 gives Energy 80.
	/// </summary>
	public bool GetMaxSingleCost(string id, ref Currency outCost)
	{
		Cost cost;
		bool success = _costs.TryGetValue(id, out cost);
		if (success)
		{
			// These starting values are what comes back when no amount is above zero, including a
			// cost whose currencies are all -1, so the result is then Matter with value 0.
			string costType = Currency.Matter;
			int costValue = 0;
			if (cost.Matter > costValue)
			{
				costValue = cost.Matter;
				costType = Currency.Matter;
			}
			if (cost.Antimatter > costValue)
			{
				costValue = cost.Antimatter;
				costType = Currency.Antimatter;
			}
			if (cost.Tempus > costValue)
			{
				costValue = cost.Tempus;
				costType = Currency.Tempus;
			}
			if (cost.HeroPoints > costValue)
			{
				costValue = cost.HeroPoints;
				costType = Currency.HeroPoints;
			}
			if (cost.Triumph > costValue)
			{
				costValue = cost.Triumph;
				costType = Currency.Triumph;
			}
			if (cost.Stamina > costValue)
			{
				costValue = cost.Stamina;
				costType = Currency.Stamina;
			}
			if (cost.Energy > costValue)
			{
				costValue = cost.Energy;
				costType = Currency.Energy;
			}
			if (cost.PvP > costValue)
			{
				costValue = cost.PvP;
				costType = Currency.PvP;
			}
			if (cost.AscensionPoints > costValue)
			{
				costValue = cost.AscensionPoints;
				costType = Currency.AscensionPoints;
			}
			if (cost.AutoResolveTicket > costValue)
			{
				costValue = cost.AutoResolveTicket;
				costType = Currency.AutoResolveTicket;
			}
			if (cost.VictoryPoints > costValue)
			{
				costValue = cost.VictoryPoints;
				costType = Currency.VictoryPoints;
			}
			if (cost.PowerCharge > costValue)
			{
				costValue = cost.PowerCharge;
				costType = Currency.PowerCharge;
			}
			if (cost.Alliance > costValue)
			{
				costValue = cost.Alliance;
				costType = Currency.Alliance;
			}

			outCost = new Currency(costType, costValue);
		}
		return success;
	}

	public void ReloadData()
	{
		// Setup must have run first, or _assetManager is null here. The result arrives later in
		// OnCostsFileLoaded.
		_assetManager.LoadAssetAsync<TextAsset>(Files.costsFile, OnCostsFileLoaded, null, false, false);
	}

	void OnCostsFileLoaded(AssetHandle<TextAsset> assetHandle, object param)
	{
		Json.Value jCosts = Json.Factory.Null;
		try
		{
			// A parse error is caught and logged, so jCosts stays null and the branch below is
			// skipped, keeping the previous table and IsLoaded as they were.
			jCosts = Json.Parser.Parse(assetHandle.asset.text);
		}
		catch (Exception ex)
		{
			Debug.LogError("Unable to load costs file: " + ex.Message);
		}

		if (!jCosts.IsNull)
		{
			_costs.Clear();
			jCosts.ForeachObject((key, value) =>
			{
				// Each top-level key becomes one Cost. Init overlays only the currencies the JSON
				// value gives, starting from the -1 defaults.
				_costs.Add(key, new Cost());
				_costs[key].Init(value);
			});

			IsLoaded = true;
		}
		// The handle is released on both the success and the failure path.
		assetHandle.Release();
	}
	#endregion Public

	#region Public Static Functions
	/// <summary>
	/// Adds each entry of from into the first entry of to with the same Type; if none matches, it
	/// appends a copy. Both lists are matched by linear scan. For example, from [Matter 5, Tempus
	/// 2] and to [Matter 10] gives to [Matter 15, Tempus 2]. An entry appended earlier in the loop
	/// can absorb a later duplicate from from.
	/// </summary>
	static public void MergeCurrencies(List<Currency> from, List<Currency> to)
	{
		for (int i = 0; i < from.Count; ++i)
		{
			bool foundType = false;
			for (int j = 0; j < to.Count; ++j)
			{
				if (from[i].Type == to[j].Type)
				{
					to[j] = new Currency(to[j].Type, to[j].Value + from[i].Value);
					foundType = true;
					break;
				}
			}
			if (!foundType)
			{
				Currency tempCurrency = new Currency(from[i].Type, from[i].Value);
				to.Add(tempCurrency);
			}
		}
	}

	/// <summary>
	/// Maps a proto currency name to the matching currency name by ordinal string comparison,
	/// returning string.Empty for anything unrecognised. A null argument throws, since Equals is
	/// called on it.
	/// </summary>
	static public string GetCurrencyFromCurrencyProto(string currencyProto)
	{
		if(currencyProto.Equals(Currency.MatterProto))
		{
			return Currency.Matter;
		}
		if(currencyProto.Equals(Currency.AntimatterProto))
		{
			return Currency.Antimatter;
		}
		if(currencyProto.Equals(Currency.TempusProto))
		{
			return Currency.Tempus;
		}
		if(currencyProto.Equals(Currency.HeroPointsProto))
		{
			return Currency.HeroPoints;
		}
		if(currencyProto.Equals(Currency.TriumphProto))
		{
			return Currency.Triumph;
		}
		if(currencyProto.Equals(Currency.StaminaProto))
		{
			return Currency.Stamina;
		}
		if(currencyProto.Equals(Currency.EnergyProto))
		{
			return Currency.Energy;
		}
		if(currencyProto.Equals(Currency.PvPProto))
		{
			return Currency.PvP;
		}
		if(currencyProto.Equals(Currency.AscensionPointsProto))
		{
			return Currency.AscensionPoints;
		}
		if(currencyProto.Equals(Currency.AutoResolveTicketProto))
		{
			return Currency.AutoResolveTicket;
		}
		if(currencyProto.Equals(Currency.VictoryPointsProto))
		{
			return Currency.VictoryPoints;
		}
		if(currencyProto.Equals(Currency.PowerChargeProto))
		{
			return Currency.PowerCharge;
		}
		if(currencyProto.Equals(Currency.AllianceProto))
		{
			return Currency.Alliance;
		}
		return string.Empty;
	}

	/// <summary>
	/// The reverse of GetCurrencyFromCurrencyProto, with the same empty-string result for unknown
	/// names and the same exception on null.
	/// </summary>
	static public string GetCurrencyProtoFromCurrency(string currency)
	{
		if(currency.Equals(Currency.Matter))
		{
			return Currency.MatterProto;
		}
		if(currency.Equals(Currency.Antimatter))
		{
			return Currency.AntimatterProto;
		}
		if(currency.Equals(Currency.Tempus))
		{
			return Currency.TempusProto;
		}
		if(currency.Equals(Currency.HeroPoints))
		{
			return Currency.HeroPointsProto;
		}
		if(currency.Equals(Currency.Triumph))
		{
			return Currency.TriumphProto;
		}
		if(currency.Equals(Currency.Stamina))
		{
			return Currency.StaminaProto;
		}
		if(currency.Equals(Currency.Energy))
		{
			return Currency.EnergyProto;
		}
		if(currency.Equals(Currency.PvP))
		{
			return Currency.PvPProto;
		}
		if(currency.Equals(Currency.AscensionPoints))
		{
			return Currency.AscensionPointsProto;
		}
		if(currency.Equals(Currency.AutoResolveTicket))
		{
			return Currency.AutoResolveTicketProto;
		}
		if(currency.Equals(Currency.VictoryPoints))
		{
			return Currency.VictoryPointsProto;
		}
		if(currency.Equals(Currency.PowerCharge))
		{
			return Currency.PowerChargeProto;
		}
		if(currency.Equals(Currency.Alliance))
		{
			return Currency.AllianceProto;
		}
		return string.Empty;
	}
	#endregion Public Static Functions

	[DataSource("Cost", "Data/Tuning/Costs.txt", "*")]
	public class Cost
	{
		public int Matter { get { return _matter; } private set { _matter = value; } }
		public int Antimatter { get { return _anitmatter; } private set { _anitmatter = value; } }
		public int Tempus { get { return _tempus; } private set { _tempus = value; } }
		public int HeroPoints { get { return _heroPoints; } private set { _heroPoints = value; } }
		public int Triumph { get { return _triumph; } private set { _triumph = value; } }
		public int Energy { get { return _energy; } private set { _energy = value; } }
		public int Stamina { get { return _stamina; } private set { _stamina = value; } }
		public int PvP { get { return _pvp; } private set { _pvp = value; } }
		public int AscensionPoints { get { return _ascensionPoints; } private set { _ascensionPoints = value; } }
		public int AutoResolveTicket { get { return _autoresolveticket; } private set { _autoresolveticket = value; } }
		public int VictoryPoints { get { return _victoryPoints; } private set { _victoryPoints = value; } }
		public int PowerCharge { get { return _powerCharge; } private set { _powerCharge = value; } }
		public int Alliance { get { return _alliance; } private set { _alliance = value; } }
		public Dictionary<string, float> Tax { get { return _tax; } private set { _tax = value; } }

		/// <summary>
		/// Every amount starts at -1, meaning not used by this cost, until Init or Duplicate sets
		/// it.
		/// </summary>
		int _matter = -1;
		int _anitmatter = -1;
		int _tempus = -1;
		int _heroPoints = -1;
		int _triumph = -1;
		int _energy = -1;
		int _stamina = -1;
		int _pvp = -1;
		int _ascensionPoints = -1;
		int _autoresolveticket = -1;
		int _victoryPoints = -1;
		int _powerCharge = -1;
		int _alliance = -1;
		Dictionary<string, float> _tax;

		/// <summary>
		/// Copies the thirteen currency amounts through the private setters into a new Cost.
		/// </summary>
		static public Cost Duplicate(Cost c)
		{
			Cost newCost = new Cost()
			{
				Matter = c.Matter,
				Antimatter = c.Antimatter,
				Tempus = c.Tempus,
				HeroPoints = c.HeroPoints,
				Triumph = c.Triumph,
				Energy = c.Energy,
				Stamina = c.Stamina,
				PvP = c.PvP,
				AscensionPoints = c.AscensionPoints,
				AutoResolveTicket = c.AutoResolveTicket,
				VictoryPoints = c.VictoryPoints,
				PowerCharge = c.PowerCharge,
				Alliance = c.Alliance,
			};
			return newCost;
		}

		public void Init(Json.Value v)
		{
			Matter = Helpers.GetJsonValue( v, Currency.Matter, Matter );
			Antimatter = Helpers.GetJsonValue( v, Currency.Antimatter, Antimatter );
			Tempus = Helpers.GetJsonValue( v, Currency.Tempus, Tempus );
			HeroPoints = Helpers.GetJsonValue( v, Currency.HeroPoints, HeroPoints );
			Triumph = Helpers.GetJsonValue( v, Currency.Triumph, Triumph );
			Energy = Helpers.GetJsonValue( v, Currency.Energy, Energy );
			Stamina = Helpers.GetJsonValue( v, Currency.Stamina, Stamina );
			// Tax is read between the currencies and is passed through as a dictionary from key to
			// float.
			Tax = Helpers.GetJsonValue( v, "Tax", Tax );
			PvP = Helpers.GetJsonValue( v, Currency.PvP, PvP );
			AscensionPoints = Helpers.GetJsonValue( v, Currency.AscensionPoints, AscensionPoints );
			AutoResolveTicket = Helpers.GetJsonValue( v, Currency.AutoResolveTicket, AutoResolveTicket );
			VictoryPoints = Helpers.GetJsonValue( v, Currency.VictoryPoints, VictoryPoints );
			PowerCharge = Helpers.GetJsonValue( v, Currency.PowerCharge, PowerCharge );
			Alliance = Helpers.GetJsonValue( v, Currency.Alliance, Alliance );
		}
		
		/// <summary>
		/// Zeroes only the currencies this cost uses, and leaves the -1 ones alone. That way AsList
		/// and GetCost still list the same currencies afterwards, each at 0.
		/// </summary>
		public void MakeFree()
		{
			if( Matter > -1 )
				Matter = 0;
			if( Antimatter > -1 )
				Antimatter = 0;
			if( Tempus > -1 )
				Tempus = 0;
			if( HeroPoints > -1 )
				HeroPoints = 0;
			if( Triumph > -1 )
				Triumph = 0;
			if( Energy > -1 )
				Energy = 0;
			if( Stamina > -1 )
				Stamina = 0;
			if( PvP > -1 )
				PvP = 0;
			if( AscensionPoints > -1 )
				AscensionPoints = 0;
			if( AutoResolveTicket > -1 )
				AutoResolveTicket = 0;
			if( VictoryPoints > -1 )
				VictoryPoints = 0;
			if( PowerCharge > -1 )
				PowerCharge = 0;
			if( Alliance > -1 )
				Alliance = 0;
		}

		/// <summary>
		/// True when no currency in Currency.AllCurrencies is above zero, so both -1 and 0 count as
		/// free.
		/// </summary>
		public bool IsFree()
		{
			for(int i=0; i<Currency.AllCurrencies.Length; ++i)
			{
				if(this[Currency.AllCurrencies[i]] > 0)
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// Read-only lookup by currency name using ordinal comparison. An unknown name raises the
		/// assert and yields 0 rather than -1.
		/// </summary>
		public int this[string type]
		{
			get
			{
				int val = 0;
				if (Currency.Matter.Equals(type))
					val = _matter;
				else if (Currency.Antimatter.Equals(type))
					val = _anitmatter;
				else if (Currency.Tempus.Equals(type))
					val = _tempus;
				else if (Currency.HeroPoints.Equals(type))
					val = _heroPoints;
				else if (Currency.Triumph.Equals(type))
					val = _triumph;
				else if (Currency.Energy.Equals(type))
					val = _energy;
				else if (Currency.Stamina.Equals(type))
					val = _stamina;
				else if (Currency.PvP.Equals(type))
					val = _pvp;
				else if (Currency.AscensionPoints.Equals(type))
					val = _ascensionPoints;
				else if (Currency.AutoResolveTicket.Equals(type))
					val = _autoresolveticket;
				else if (Currency.VictoryPoints.Equals(type))
					val = _victoryPoints;
				else if (Currency.PowerCharge.Equals(type))
					val = _powerCharge;
				else if (Currency.Alliance.Equals(type))
					val = _alliance;
				else
					DebugUtils.Assert(false, "Unknown Currency type: ", type);
				return val;
			}
		}

		/// <summary>
		/// Builds a new list on each call, in the same order and with the same -1 filtering as
		/// GetCost.
		/// </summary>
		public List<Currency> AsList()
		{
			List<Currency> list = new List<Currency>( Currency.AllCurrencies.Length );
			if( Matter > -1 )
				list.Add( new Currency(Currency.Matter, Matter) );
			if( Antimatter > -1 )
				list.Add( new Currency(Currency.Antimatter, Antimatter) );
			if( Tempus > -1 )
				list.Add( new Currency(Currency.Tempus, Tempus) );	
			if( HeroPoints > -1 )
				list.Add( new Currency(Currency.HeroPoints, HeroPoints) );	
			if( Triumph > -1 )
				list.Add( new Currency(Currency.Triumph, Triumph) );
			if( Energy > -1 )
				list.Add( new Currency(Currency.Energy, Energy) );
			if( Stamina > -1 )
				list.Add( new Currency(Currency.Stamina, Stamina) );
			if( PvP > -1 )
				list.Add( new Currency(Currency.PvP, PvP) );
			if( AscensionPoints > -1 )
				list.Add( new Currency(Currency.AscensionPoints, AscensionPoints) );
			if( AutoResolveTicket > -1 )
				list.Add( new Currency(Currency.AutoResolveTicket, AutoResolveTicket) );
			if( VictoryPoints > -1 )
				list.Add( new Currency(Currency.VictoryPoints, VictoryPoints) );	
			if( PowerCharge > -1 )
				list.Add( new Currency(Currency.PowerCharge, PowerCharge) );	
			if( Alliance > -1 )
				list.Add( new Currency(Currency.Alliance, Alliance) );
			return list;		
		}
	}
}
