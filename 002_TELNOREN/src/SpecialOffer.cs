/*
 * Holds a special offer's id, expiry timestamp and purchase strings, all filled from JSON by Load.
 */
using System.Collections.Generic;

public class SpecialOffer
{
	public string			id;
	public long 			expireTimestamp;

	private List<string>	_purchases;
	public List<string>		Purchases { get { return _purchases; } }

	//******************************************************************************************************************
	public SpecialOffer()
	{
	}

	//******************************************************************************************************************
	public void Load( string specialOfferId, Json.Value data )
	{
		id = specialOfferId;
		expireTimestamp = data[ "expireTimestamp" ].AsLong;
		// Each Load call builds a fresh list, dropping earlier purchases; before Load, Purchases
		// returns null.
		_purchases = new List<string>();

		Json.Value jsonPurchases = data[ "purchases" ];
		// A null or non-array "purchases" value leaves the list empty.
		if ( !jsonPurchases.IsNull && jsonPurchases.IsArray )
		{
			jsonPurchases.ForeachArray( (i, v) => 
			{
				_purchases.Add( v.AsString );
			} );
		}
	}
}
