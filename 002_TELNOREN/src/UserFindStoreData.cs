using UnityEngine;

/// <summary>
/// UserFindData that represents a store item or currency pack
/// </summary>
public class UserFindStoreData : IUserFindData
{
    /// <summary>
    /// The unique ID of this particular piece of data
    /// </summary>
    public int id;

    /// <summary>
    /// Determines the order this data should appear when sorting a list of UserFindData items (Not necessarily in memory)
    /// </summary>
    public int sortKey;

    /// <summary>
    /// The Store Offer the user is predicted to have missed
    /// </summary>
    public StoreManagerV2.StoreOffer offer;

    /// <summary>
    /// Ratio of the percentage between price and starting price
    /// </summary>
    public float percentage;

    /// <summary>
    /// Default ctor, needed for deserialization
    /// </summary>
    public UserFindStoreData()
    {}

    /// <summary>
    /// Get the unique ID of this data
    /// </summary>
    public int ID 
    {
        get { return id; }
    }

    /// <summary>
    /// Get the sort key for this data. Should not be changed once initialized unless you want to change order of items in a list.
    /// </summary>
    public int SortKey 
    {
        get { return sortKey; }
    }

    /// <summary>
    /// Get the data type
    /// </summary>
    public UserFindDataType Type 
    {
        get { return UserFindDataType.Store; }
    }

    /// <summary>
    /// Create a new store data item out of the given offer
    /// </summary>
    public static UserFindStoreData Create(StoreManagerV2.StoreOffer offer)
    {
        UserFindStoreData result = new UserFindStoreData();
        result.offer = offer;
        return result;
    }
}
