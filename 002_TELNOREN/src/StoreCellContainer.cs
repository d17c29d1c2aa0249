/*
 * Holds a fixed list of card slots assigned in the inspector and fills them in order. AddCard and
 * AddPurchasedCard set up the slot at index Count and advance it. Start hides the unfilled slots,
 * and Teardown reaches only the filled ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreCellContainer : MonoBehaviour
{
    [SerializeField]
    private List<StoreCardHub> cards;
    
    public int Capacity { get { return cards.Count; } }
    public int Count { get; private set; }
    
    /// <summary>
    /// Clamped at zero so it never goes negative.
    /// </summary>
    public int Available { get { return Mathf.Max(0, Capacity - Count); } }
    
    public StoreCardHub this[int index]
    {
        // Returns null for any index outside the filled slots, even when a slot exists there.
        get { return ((index >= 0) && (index < Count)) ? cards[index] : null; }
    }
    
    void Start()
    {
        for (int i = Count; i < Capacity; i++)
        {
            cards[i].gameObject.SetActive(false);
        }
    }

    public void Setup()
    {
    }

    public void Teardown()
    {
        for (int i = 0; i < Count; i++)
        {
            cards[i].Teardown();
        }
    }

    public bool AddCard(StoreManagerV2.StoreOffer offer)
    {
        if (Available > 0)
        {
            // The post-increment takes the slot at the old Count. For example, with Capacity 3 and
            // Count 1, slot 1 is used and Count becomes 2.
            StoreCardHub card = cards[Count++];
            card.SetupCard(offer);
            card.gameObject.SetActive(true);
            return true;
        }
        return false;
    }
    
    public bool AddPurchasedCard(StoreManagerV2.StoreOffer offer)
    {
        if (Available > 0)
        {
            StoreCardHub card = cards[Count++];
            card.SetupPurchasedCard(offer);
            card.gameObject.SetActive(true);
            return true;
        }
        return false;
    }
}
