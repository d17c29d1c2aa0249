/*
 * Builds a row of tab buttons by cloning a hidden template, one clone per store tab keyed by the
 * tab's name, and lays them out with the attached grid. AddTab wires each clone's click to
 * OnTabClicked, which puts every button back to Normal and then the clicked one to Active before
 * running that tab's action. SetActiveTab highlights a tab by name without running its action, and
 * Clear destroys every clone and forgets them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class StoreTabGroup : UIElement
{   
    public StoreTabButton storeTabButtonPrefab;
    
    private UIGrid _grid;
    
    private Dictionary<string, StoreTabButton> _tabButtons = new Dictionary<string, StoreTabButton>();
    
	protected override void OnEnter(int direction, object param)
	{
	    base.OnEnter(direction, param);
	    // Hides the template so only its clones show; each clone is activated in AddTab.
	    storeTabButtonPrefab.gameObject.SetActive(false);
	}
    
    public void AddTab(StoreTab tab, Action action)
    {
        var button = FrameworkUIHelpers.InstantiateUIPrefab<StoreTabButton>(storeTabButtonPrefab.gameObject, this);
        button.gameObject.SetActive(true);
        // Dictionary.Add throws on a repeated key, so tab names must be unique until Clear runs.
        _tabButtons.Add(tab.name, button);
        
        UILabel nameLabel = button.gameObject.GetComponentInChildren<UILabel>();
        if (nameLabel != null)
        {
            nameLabel.text = tab.GetTabName();
        }
    
        // The lambda captures this button and this action, so each click activates its own button
        // and runs its own action.
        button.onClick.Add(new EventDelegate(() => { OnTabClicked(button, action); }));
        
        if (_grid == null)
        {
            // The grid is looked up on the first added tab and reused after that.
            _grid = GetComponent<UIGrid>();
        }
        
        // Repositioning after every add puts the new clone in its place in the layout.
        _grid.Reposition();
    }

    public void Clear()
    {
        foreach (var entry in _tabButtons)
        {
            UnityEngine.Object.Destroy(entry.Value.gameObject);
        }
        
        _tabButtons.Clear();
    }

    public void SetActiveTab(StoreTab tab)
    {
        StoreTabButton tabButton = null;
        _tabButtons.TryGetValue(tab.name, out tabButton);
        
        if (tabButton != null)
        {
            // A null action changes only the highlight; the tab's click action is not run.
            OnTabClicked(tabButton, null);
        }
    }

    private void OnTabClicked(StoreTabButton button, Action action)
    {   
        foreach (var entry in _tabButtons)
        {        
            entry.Value.SetState(StoreTabButton.StoreTabButtonState.Normal);
        }
        
        button.SetState(StoreTabButton.StoreTabButtonState.Active);
        
        if (action != null)
        {
            action();
        }
    }
}
