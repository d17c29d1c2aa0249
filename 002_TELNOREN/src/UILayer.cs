/*
 * Keeps a stack of UI GameObjects for one depth band, with the newest entry last. Adding an object
 * pushes it, runs its UIElement enter hooks and moves each child UIPanel depth into the band.
 * Dismissing an object removes it, runs its exit hook and destroys it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class UILayer
{
	private int _id;
	private int _minDepth;
	private int _maxDepth;
	private List<GameObject> _objects = new List<GameObject>();

	public UILayer(int id, int minDepth, int maxDepth)
	{
		_id = id;
		_minDepth = minDepth;
		_maxDepth = maxDepth;
	}

    public int MinDepth { get { return _minDepth; } }
    public int MaxDepth { get { return _maxDepth; } }
	public int Count { get { return _objects.Count; } }
	public int ID { get { return _id; } }

	/// <summary>
	/// The most recently added object is the top. Asserts that the layer is not empty.
	/// </summary>
	public GameObject GetTopElement()
	{
		DebugUtils.Assert(_objects.Count > 0, "Request for GetTopElement when a layer has no elements");

		return _objects[_objects.Count - 1];
	}

	public T[] GetElementsByType<T>() where T : UIElement
	{
		var outValues = new List<T>();
		// Walks from newest to oldest, so the result lists the top element first. Destroyed or
		// null entries are skipped.
		for (int i = _objects.Count - 1; i >= 0; i--)
		{
			var go = _objects[i];
			if (go != null)
			{
				var component = go.GetComponent<T>();
				if (component != null)
				{
					outValues.Add(component);
				}
			}
		}

		return outValues.ToArray();
	}

	public void AddElement(GameObject obj, int direction = 0, int layerIndex = 0, object param = null)
	{
		DebugUtils.Assert(obj != null, "trying to add null element to UI!");

		_objects.Add(obj);

		var element = obj.GetComponent<UIElement>();

		if (element != null)
		{
			// The enter hook runs before depths are offset. Only after that is the layer depth set
			// and OnEntered called.
			element.InvokeOnEnterWithLayer(direction, param, layerIndex);	
		}

		OffsetDepth(obj, _minDepth, _maxDepth);

		if (element != null)
		{
			element.SetLayerDepth(_minDepth);
			element.OnEntered();
		}
	}

	public static void OffsetDepth(GameObject gameObject, int lowerThreshold, int upperThreshold) 
	{
        // Passing true includes inactive children, so hidden panels are shifted too.
        UIPanel[] panels = gameObject.GetComponentsInChildren<UIPanel>(true);
        for (int i = 0; i < panels.Length ; i++)
        {
            UIPanel panel = panels[i];
            // With minDepth 100 and maxDepth 200, a panel depth of 5 becomes 105. A depth of 150
            // gives 250, which clamps to 199.
            panel.depth = Mathf.Clamp(panel.depth + lowerThreshold, lowerThreshold, upperThreshold - 1);
        }
	}

	public bool DismissElement(GameObject obj, int direction = 0, bool terminating = false) 
	{
		bool result = false;
		if( obj != null )
		{
			// Returns true only if obj was in the layer. A null obj logs a warning and returns
			// false.
			result = _objects.Remove( obj );
			if( result )
			{
				//obj might not have an element attached but it might be the GUI
				var element = obj.GetComponent<UIElement>();
				if( element != null )
				{
					element.InvokeOnExit( direction, terminating );
				}
				obj.SetActive( false );
				obj.transform.parent = null;
				UnityEngine.Object.Destroy( obj );
			}
		}
		else
		{
			Debug.LogWarning("Dismissing Null Element!");
			_objects.Remove( obj );
		}
		return result;
	}

	public int DismissElementsByType<T>(int direction) where T : UIElement
	{
		int dismissCount = 0;
		// The array is a snapshot, so DismissElement can remove entries from _objects during the
		// loop.
		var elements = GetElementsByType<T>();
		for (int i = 0, icount = elements.Length; i < icount; i++)
		{
			var element = elements[i];
			bool success = DismissElement(element.gameObject, direction);
			if (success)
			{
				dismissCount++;
			}
		}

		return dismissCount;
	}

	public void DismissAll(int direction)
	{
		// Pops from the end and calls exit hooks with terminating false. Null entries are removed
		// too.
		while (_objects.Count > 0)
		{
			var obj = _objects[_objects.Count - 1];

			var element = obj != null ? obj.GetComponent<UIElement>() : null;
			if (element != null) element.InvokeOnExit(direction, false);

			if (obj != null) UnityEngine.Object.Destroy(obj);
			_objects.RemoveAt(_objects.Count - 1);
		}
	}
};
