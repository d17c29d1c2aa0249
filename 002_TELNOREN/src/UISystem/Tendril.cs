/*
 * Groups tendrils under one collection that owns a single UIElementsManager shared with every
 * tendril it creates. Tendrils are stored in a dictionary by id, and a parallel list keeps
 * creation order for iteration. Counts and emptiness are summed over all tendrils. Back-key
 * handling, popping and lookups walk the shared manager's priority order from offset 0. Setup must
 * run before any call that touches the manager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UISystem
{
public abstract class Tendril
{
	protected bool IsActive;
	protected UIElementsManager _elementsManager;
	protected RalveRen _app;

	protected UIManager UIManager { get { return _app == null ? null : _app.GetUIManager(); } }

	public string Id { get; private set; }
	public TendrilCollection TendrilCollection { get; private set; }
	public abstract int Count { get; }
	public virtual int NavigableCount { get { return Count; } }
	public bool Empty { get { return Count <= 0; } }
	public bool NavigableEmpty { get { return NavigableCount <= 0; } }

	public virtual void Setup(string tendrilId, TendrilCollection tendrilCollection, RalveRen app, UIElementsManager elementsManager)
	{
		Id = tendrilId;
		TendrilCollection = tendrilCollection;
		_app = app;
		_elementsManager = elementsManager;

		IsActive = true;
	}

	public virtual void OnUpdate() {}
	public virtual void OnBack() {}

	/// <summary>
	/// Tears down the elements manager passed in Setup, which for tendrils made by
	/// TendrilCollection.GetTendril is the collection's shared manager.
	/// </summary>
	public virtual void Teardown()
	{
		IsActive = false;

		if (_elementsManager != null)
		{
			_elementsManager.Teardown();
			_elementsManager = null;
		}

		_app = null;
	}

	public abstract bool HasElementWithId(string prefabId);
}

public class TendrilCollection
{
	public string Id { get; private set; }
	public bool IsAwake { get; private set; }

	public bool Empty
	{
		get
		{
			for (int i = 0; i < _tendrilIds.Count; ++i)
			{
				if (_tendrils[_tendrilIds[i]].Empty == false)
				{
					return false;
				}
			}

			return true;
		}
	}

	public bool NavigableEmpty
	{
		get
		{
			for (int i = 0; i < _tendrilIds.Count; ++i)
			{
				if (_tendrils[_tendrilIds[i]].NavigableEmpty  == false)
				{
					return false;
				}
			}
			
			return true;
		}
	}

	public int Count
	{
		get
		{
			int count = 0;
			for (int i = 0; i < _tendrilIds.Count; ++i)
			{
				count += _tendrils[_tendrilIds[i]].Count;
			}

			return count;
		}
	}

	public int CountForTendrilsOfType<T>() where T : Tendril
	{
		var count = 0;
		// The statement lambda returns nothing, so it binds to the Action overload and visits
		// every tendril of exactly type T.
		Foreach<T>((T t) => { count += t.Count; });
		return count;
	}

	public TendrilCollection(string id)
	{
		Id = id;
		IsAwake = true;
	}

	public void Setup(RalveRen app, TargetPrioritizerType targetPrioritizerType = TargetPrioritizerType.Depth)
	{
		_app = app;
		_elementsManager = new UIElementsManager(targetPrioritizerType);
	}

	/// <summary>
	/// Tendrils are torn down first, then the shared manager once more; Setup must have run, since
	/// _elementsManager is otherwise null.
	/// </summary>
	public void Teardown()
	{
		for (int i = 0; i < _tendrilIds.Count; ++i)
		{
			_tendrils[_tendrilIds[i]].Teardown();
		}

		_tendrilIds.Clear();
		_tendrils.Clear();

		_elementsManager.Teardown();
		_app = null;
	}

	/// <summary>
	/// Walks elements from offset 0 upward and gives the back key to the first one without
	/// NoBackKey; a missing element or one with NeuterBackKey ends the search unhandled. Example:
	/// if the top element has NoBackKey and the next has neither flag, the second one gets OnBack
	/// and true is returned.
	/// </summary>
	public bool OnBack()
	{
		int numBackReceiverElementsToBeFound = _elementsManager.Count;

		UIElementsManager.ElementController element;
		for (int i = 0; i < numBackReceiverElementsToBeFound; ++i)
		{
			element = _elementsManager.GetElementByPriorityOffset(i);

			if (element == null || element.Element == null)
			{
				break;
			}

			if (element.Element.Flags.AllSet(TendrilFlag.NeuterBackKey))
			{
				break;
			}
			
			if (element.Element.Flags.NoneSet(TendrilFlag.NoBackKey))
			{
				element.Element.OnBack();
				return true;
			}
		}

		return false;
	}

	public void OnUpdate()
	{
		for (int i = 0; i < _tendrilIds.Count; ++i)
		{
			_tendrils[_tendrilIds[i]].OnUpdate();
		}
	}

	public void Wake(SingleUseCallback onWoken = null)
	{
		IsAwake = true;
		_elementsManager.Wake(onWoken);
	}
	
	public void Hibernate()
	{
		IsAwake = false;
		_elementsManager.Hibernate();
	}

	/// <summary>
	/// Matches the exact runtime type, so subclasses of T are skipped; a true result from action
	/// stops the walk.
	/// </summary>
	public void Foreach<T>(System.Func<T, bool> action) where T : Tendril
	{
		for (int i = 0; i < _tendrilIds.Count; ++i)
		{
			Tendril tendril = _tendrils[_tendrilIds[i]];
			if (tendril.GetType() == typeof(T))
			{
				if (action((T) tendril))
				{
					break;
				}
			}
		}
	}

	public void Foreach<T>(System.Action<T> action) where T : Tendril
	{
		for (int i = 0; i < _tendrilIds.Count; ++i)
		{
			Tendril tendril = _tendrils[_tendrilIds[i]];

			if (tendril.GetType() == typeof(T))
			{
				action((T) tendril);
			}
		}
	}

	/// <summary>
	/// Applies action only to the highest-priority element whose PanelId equals prefabId, and
	/// reports whether one was found.
	/// </summary>
	public bool ForLastUIElementDo(string prefabId, System.Action<UIElementsManager.ElementController> action)
	{
		UIElementsManager.ElementController element;
		int numBackReceiverElementsToBeFound = _elementsManager.Count;

		for (int i = 0; i < numBackReceiverElementsToBeFound; ++i)
		{
			element = _elementsManager.GetElementByPriorityOffset(i);

			if (element != null && element.ShadowElement.PanelId == prefabId)
			{
				action(element);
				return true;
			}
		}
		return false;
	}

	public UIElementsManager.ElementController GetElementByPriorityOffset(int offset = 0)
	{
		return _elementsManager.GetElementByPriorityOffset(offset);
	}

	public bool HasElementWithId(string prefabId)
	{
		for (int i = 0; i < _tendrilIds.Count; ++i)
		{
			if (_tendrils[_tendrilIds[i]].HasElementWithId(prefabId))
			{
				return true;
			}
		}

		return false;
	}

	public T GetTendril<T>(string tendrilId) where T : Tendril, new()
	{
		Tendril tendril = null;
		_tendrils.TryGetValue(tendrilId, out tendril);

		// A missing id creates and sets up a new T that shares this collection's app and manager;
		// an existing tendril of another type fails the assert and comes back as null.
		if (tendril == null)
		{
			tendril = new T();
			tendril.Setup(tendrilId, this, _app, _elementsManager);
			_tendrils.Add(tendrilId, tendril);
			_tendrilIds.Add(tendrilId);
		}

		DebugUtils.Assert(tendril is T, "TendrilCollection.GetTendril: Tendril '", tendrilId, "'' is not of requested type, ", typeof(T), ". It is ", (tendril == null ? "null" : tendril.GetType().ToString()));
		return tendril as T;
	}

	public int PopElements(int n)
	{
		int nRequestedPops = n;
		UIElementsManager.ElementController element;
		UIElementsManager.ElementController lastElement = null;

		// Closes the top element until n counted pops are done, or until the top stays the same
		// after a close, which ends the loop even when Close leaves the element in place.
		while (n > 0 && (element = _elementsManager.GetElementByPriorityOffset(0)) != null)
		{
			if (element == lastElement)
			{
				break;
			}

			// Elements flagged NoNavigation or NeuterBackKey are closed but not counted. Example:
			// n = 2 with tops A (NoNavigation), B, C closes all three and returns 2.
			if (element.ShadowElement.Flags.NoneSet(TendrilFlag.NoNavigation | TendrilFlag.NeuterBackKey))
			{
				--n;
			}

			element.Close();
			OnUpdate();
			lastElement = element;
		}

		return nRequestedPops - n;
	}

	public bool PopElementsUntil(System.Func<UIElementsManager.ElementController.ElementShadowData, bool> untilFunc)
	{
		UIElementsManager.ElementController lastElement = null;

		while (Empty == false)
		{
			UIElementsManager.ElementController element = _elementsManager.GetElementByPriorityOffset(0);
			DebugUtils.Assert(element != null, "Controller is null!");
			// The matching element is checked before any close, so it stays open and true is
			// returned.
			if (untilFunc(element.ShadowElement) == true)
			{
				return true;
			}

			// Without this check, an element that stays on top after Close would be picked again
			// on every pass.
			if (element == lastElement)
			{
				return false;
			}

			element.Close();
			OnUpdate();
			lastElement = element;
		}
		return false;
	}

	private UIElementsManager _elementsManager;
	private RalveRen _app;
	private Dictionary<string, Tendril> _tendrils = new Dictionary<string, Tendril>();
	private List<string> _tendrilIds = new List<string>();
}
}
