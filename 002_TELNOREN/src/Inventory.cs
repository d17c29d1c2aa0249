/*
 * Maps item ids to stack counts. SetItemStackCount clamps counts below zero and removes an entry
 * when its count reaches zero. The Items setter replaces the whole dictionary directly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Inventory {
	private Dictionary<string, int> _items;
	
	public Inventory() {
		_items = new Dictionary<string, int>();
	}
	
	public Dictionary<string, int> Items {
		get { return _items; }
		set { _items = value; }
	}
	
	public void Teardown() {
		_items.Clear();
	}
	
	public int GetItemCount() {
		return _items.Count;
	}
	
	/// <summary>
	/// An unknown item returns 0, because TryGetValue sets the out value to the default.
	/// </summary>
	public int GetItemStackCount(string item) {
		int count = 0;
		_items.TryGetValue(item, out count);
		return count;
	}
	
	public void ForeachItem(Action<string, int> func) {
		foreach (KeyValuePair<string, int> pair in _items) {
			func(pair.Key, pair.Value);
		}
	}
	
	/// <summary>
	/// A count of -4 is clamped to 0 and removes the item, while a count of 3 is stored as is.
	/// </summary>
	public void SetItemStackCount(string item, int count) {
		count = Mathf.Max(0, count);
		if (count == 0) {
			if (_items.ContainsKey(item)) {
				_items.Remove(item);
			}
		}
		else {
			_items[item] = count;
		}
	}
}
