using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instantiates and maintains a set of StoreCellContainers.
/// </summary>
public class StoreCellManager : MonoBehaviour
{
    [Header("Prefabs")]
    [SerializeField]
    StoreCellContainer featuredOffersPrefab;
    
    [SerializeField]
    StoreCellContainer regularOffersPrefab;

    List<StoreCellContainer> _containers = new List<StoreCellContainer>();
    
    // best to initialize this to true, because then the first card in the first container can be regular
    // without causing us to trip over the logs.  if the first card is featured, this variable will be overridden
    // before its use.
    bool _lastCardWasFeatured = true;

    StoreCellContainer LastCellContainer { get { return _containers.Count == 0 ? null : _containers[_containers.Count - 1]; } }
    public int NumContainers { get { return _containers.Count; } }
    
    public StoreCellContainer this[int index]
    {
        get
        {
            return ((index >= 0) && (index < _containers.Count)) ?
                _containers[index] :
                null;
        }
    }

    void Awake()
    {
        // these containers (which hold some number of cards per row) must be properly sized prior to any GridManager solutions
        // being calculated, which happens at OnPostStart (which occurs after all monobehaviours have run their
        // OnStarts).  if we instantiate these "cards-per-row" containers in narrow, vertical format, they will demand
        // a lot more size in the row direction (up/down), & we will miscalculate the size of the grid.

        // we had to move the setting active until here, because the prefabs will not activate in Start or OnPostStart.
        featuredOffersPrefab.gameObject.SetActive(false);
        regularOffersPrefab.gameObject.SetActive(false);
    }

    public void Setup()
    {
    }

    public void Teardown()
    {
        Clear();
    }

    /// <summary>
    /// Collects components only from the current containers; the inactive prefabs are not included.
    /// </summary>
    public List<T> GetComponentsInContainers<T>(bool includeInactive = false)
    {
        List<T> components = new List<T>();
        for (int i = 0; i < _containers.Count; i++)
        {
            components.AddRange(_containers[i].GetComponentsInChildren<T>(includeInactive));
        }
        return components;
    }

    public void Clear()
    {
        for (int i = 0; i < _containers.Count; i++)
        {
            _containers[i].Teardown();
            // Each container is torn down before it is destroyed, so its cards are released first.
            // Clearing the list afterwards resets LastCellContainer to null.
            Destroy(_containers[i].gameObject);
        }
        _containers.Clear();
    }

    /// <summary>
    /// Adds the specified card to its appropriate container
    /// </summary>
    /// <param name="parent">Passed so that we can instantiate the cell-container prefabs and junk</param>
    /// <param name="offer">The store card about to be added</param>
    public void AddCard(MonoBehaviour parent, StoreManagerV2.StoreOffer offer)
    {
        bool currCardIsFeatured = offer.featured;

        // find the last card container, which should be the one we want to add this card to.  if there is no
        // last container (first call), or if the last container is full, or if the last card and this card disagree
        // about whether one of them is a featured card, then we need a new container.
        StoreCellContainer cellContainer = LastCellContainer;
        // A new container starts on the first card, when the last container is full, or when the
        // card's featured flag differs from the previous card's, so featured and regular cards
        // never share a container.
        if ((cellContainer == null) || (cellContainer.Available == 0) || (_lastCardWasFeatured != currCardIsFeatured))
        {
            GameObject prefab = (currCardIsFeatured ? featuredOffersPrefab : regularOffersPrefab).gameObject;
            cellContainer = FrameworkUIHelpers.InstantiateUIPrefab<StoreCellContainer>(prefab, parent);
            cellContainer.Setup();
            cellContainer.gameObject.SetActive(true);
            // The name includes the container's index before it is added to the list, counting
            // from 0.
            cellContainer.gameObject.name = "Container " + NumContainers + (currCardIsFeatured ? " (Featured)" : " (Regular)");
            _containers.Add(cellContainer);
        }

        // add the card.  tell the container whether the card is featured so the container knows whether to build
        // a wider or taller container for the card
        cellContainer.AddCard(offer);
        _lastCardWasFeatured = currCardIsFeatured;
    }
    
    public void AddPurchasedCard(MonoBehaviour parent, StoreManagerV2.StoreOffer offer)
    {
        bool currCardIsFeatured = offer.featured;

        // find the last card container, which should be the one we want to add this card to.  if there is no
        // last container (first call), or if the last container is full, or if the last card and this card disagree
        // about whether one of them is a featured card, then we need a new container.
        StoreCellContainer cellContainer = LastCellContainer;
        if ((cellContainer == null) || (cellContainer.Available == 0) || (_lastCardWasFeatured != currCardIsFeatured))
        {
            GameObject prefab = (currCardIsFeatured ? featuredOffersPrefab : regularOffersPrefab).gameObject;
            cellContainer = FrameworkUIHelpers.InstantiateUIPrefab<StoreCellContainer>(prefab, parent);
            cellContainer.Setup();
            cellContainer.gameObject.SetActive(true);
            // Unlike AddCard, the new container keeps the prefab's instance name.
            _containers.Add(cellContainer);
        }

        // add the card.  tell the container whether the card is featured so the container knows whether to build
        // a wider or taller container for the card
        cellContainer.AddPurchasedCard(offer);
        _lastCardWasFeatured = currCardIsFeatured;
    }
}
