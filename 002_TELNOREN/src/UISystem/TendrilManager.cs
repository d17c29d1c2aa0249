/*
 * Keeps a stack of tendril collections in which only the top one, Current, is awake. Each push,
 * and each pop that removes collections, ends in SetStackStates, which wakes the top, hibernates
 * the rest and forwards the wake callback. The manager registers with the input processor at
 * priority 0 and passes the back key to Current. Navigation methods pop elements through the
 * collections, remove collections left with nothing navigable, and report completion through
 * single-use callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UISystem
{
public class TendrilManager : IInputReceiver
{
	private const string LOG_PREFIX = "<b><color=#bb00bb>Tendril Manager</color> - </b>";

	private InputProcessor _inputProcessor;
	private RalveRen _app;

	public int InputReceiverPriority { get { return 0; } }

	public TendrilCollection Current { get {return _tcStack.Count > 0 ? _tcStack[_tcStack.Count - 1] : null;} }

	public TendrilManager(RalveRen app, InputProcessor inputProcessor)
	{
		_app = app;
		_inputProcessor = inputProcessor;
		_inputProcessor.RegisterReceiver(this);
	}

	public void Teardown()
	{
		for (int i = 0; i < _tcStack.Count; ++i)
		{
			_tcStack[i].Teardown();
		}
		_tcStack.Clear();

		if (_inputProcessor != null)
		{
			_inputProcessor.UnregisterReceiver(this);
			_inputProcessor = null;
		}

		_app = null;
	}

	public TendrilCollection PushTendrilCollection(string tcId, TargetPrioritizerType targetPrioritizerType, SingleUseCallback onVisibleTCWoken = null)
	{
		TendrilCollection tc = new TendrilCollection(tcId);
		tc.Setup(_app, targetPrioritizerType);
		_tcStack.Add(tc);
		SetStackStates(onVisibleTCWoken);
		return tc;
	}
	
	public void PopTendrilCollections(int n, SingleUseCallback onVisibleTCWoken = null)
	{
		if (n <= 0)
		{
			SingleUseCallback.Invoke(onVisibleTCWoken);
			return;
		}

		int count = _tcStack.Count;
		// Clamps the range to the stack: a count of 3 with n of 5 gives sliceStart 0 and
		// sliceCount 3, and the loop tears down all three from the top.
		int sliceStart = Mathf.Max(0, count - n);
		int sliceCount = Mathf.Min(count, n);

		for (var i = count - 1; i >= 0 && n > 0; --i, --n)
		{
			var tc = _tcStack[i];
			tc.Teardown();
		}

		if (sliceCount > 0)
		{
			_tcStack.RemoveRange(sliceStart, sliceCount);
			SetStackStates(onVisibleTCWoken);
		}
		else
		{
			// Empty stack: there is nothing to wake, but the callback is still invoked.
			SingleUseCallback.Invoke(onVisibleTCWoken);
		}

	}

	public void PopEmptyTendrilCollections()
	{
		PopTendrilCollectionsWhile((TendrilCollection tc) => { return tc.Empty; });
	}

	public void PopNavigableEmptyTendrilCollections(SingleUseCallback onVisibleTCWoken = null)
	{
		PopTendrilCollectionsWhile((TendrilCollection tc) => { return tc.NavigableEmpty; }, onVisibleTCWoken);
	}

	public void PopToTendrilCollection(string tcId, bool safe = false, SingleUseCallback onVisibleTCWoken = null)
	{
		if (safe)
		{
			bool tcIdInStack = false;
			for (int i = _tcStack.Count-1; tcIdInStack == false && i >= 0; --i)
			{
				if (_tcStack[i].Id == tcId)
				{
					// Runs only on a match inside the search loop, and setting the flag ends that
					// loop, so the pop happens once.
					PopTendrilCollectionsWhile((TendrilCollection tc) => { return tc.Id != tcId; }, onVisibleTCWoken);
					tcIdInStack = true;
				}
			}

			if (tcIdInStack == false)
			{
				SingleUseCallback.Invoke(onVisibleTCWoken);
			}
		}
		else
		{
			// If tcId is not on the stack, every collection is torn down and popped.
			PopTendrilCollectionsWhile((TendrilCollection tc) => { return tc.Id != tcId; }, onVisibleTCWoken);
		}
	}

	public void PopTendrilCollectionsWhile(System.Func<TendrilCollection, bool> whileFunc = null, SingleUseCallback onVisibleTCWoken = null)
	{
		int count = _tcStack.Count;
		int sliceLength = 0;

		for (int i = count-1; i >= 0; --i)
		{
			var tc = _tcStack[i];

			if (whileFunc(tc))
			{
				tc.Teardown();
			}
			else
			{
				break;
			}
			++sliceLength;
		}

		int sliceStart = Mathf.Max(0, count - sliceLength);

		if (sliceLength > 0)
		{
			_tcStack.RemoveRange(sliceStart, sliceLength);
		}

		// Runs even when nothing was popped, so the top is woken again and handed the callback.
		SetStackStates(onVisibleTCWoken);
	}

	public void GoBackBy(int n, bool stopAtTCBoundary = false, SingleUseCallback<bool> onComplete = null)
	{
		if (n <= 0)
		{
			SingleUseCallback<bool>.Invoke(onComplete, false);
			return;
		}

		TendrilCollection tc;
		while (n > 0  &&  (tc = Current) != null)
		{
			int pops = tc.PopElements(n);
			n -= pops;

			// A collection left with nothing navigable is popped; stopAtTCBoundary ends the walk
			// there even if pops remain.
			if (tc.NavigableEmpty)
			{
				PopTendrilCollections(1);
				if (stopAtTCBoundary)
				{
					break;
				}
			}
			else
			{
				// Zero pops from a collection that still has navigable elements means no further
				// progress, so the loop stops.
				if (pops <= 0)
				{
					break;
				}
			}
		}

		// With n above 0 the result handed on is always true, passed through the callback given to
		// PopNavigableEmptyTendrilCollections.
		PopNavigableEmptyTendrilCollections(new SingleUseCallback( () => { SingleUseCallback<bool>.Invoke(onComplete, true); } ));
	}

	public void GoBackTo(string prefabId, int extraPops = 0, bool safe = false, SingleUseCallback<bool> onComplete = null)
	{
		if (safe)
		{
			for (int i = 0, count = _tcStack.Count; i < count; ++i)
			{
				if (_tcStack[i].HasElementWithId(prefabId))
				{
					GoBackUntil((UIElementsManager.ElementController.ElementShadowData element) => { return element.PanelId == prefabId;}, extraPops, onComplete);
					return;
				}
			}

			SingleUseCallback<bool>.Invoke(onComplete, false);
		}
		else
		{
			GoBackUntil((UIElementsManager.ElementController.ElementShadowData element) => { return element.PanelId == prefabId;}, extraPops, onComplete);
		}
	}

	public void GoBackUntil(System.Func<UIElementsManager.ElementController.ElementShadowData, bool> untilFunc, int extraPops = 0, SingleUseCallback<bool> onComplete = null)
	{
		// Bounds the search at 3 more than the total element count, because a collection whose
		// PopElementsUntil fails without emptying is tried again. Example: collections holding 2
		// and 1 elements give 6 tries.
		int tries = 3;

		// calculate how far to look down the stack
		for (int i = _tcStack.Count-1; i >= 0; --i)
		{
			tries += _tcStack[i].Count;
		}

		int tcIdx = _tcStack.Count - 1;
		TendrilCollection tc = tcIdx >= 0 ? _tcStack[tcIdx] : null;

		bool conditionMet = false;
		int nTCPops = 0;

		while (tc != null && !conditionMet && --tries >= 0)
		{
			conditionMet = tc.PopElementsUntil(untilFunc);

			// Emptied collections are only skipped here by index; they are all removed together
			// after the loop.
			if (tc.NavigableEmpty)
			{
				++nTCPops;
				--tcIdx;
				tc = tcIdx >= 0 ? _tcStack[tcIdx] : null;
			}
		}

		// Running out of tries reports false, though the skipped collections are still popped.
		if (tries < 0)
		{
			PopTendrilCollections(nTCPops);
			SingleUseCallback<bool>.Invoke(onComplete, false);
		}
		else if (extraPops > 0)
		{
			PopTendrilCollections(nTCPops);
			// Completion passes to GoBackBy, which reports true rather than conditionMet.
			GoBackBy(extraPops, false, onComplete);
		}
		else
		{
			PopTendrilCollections(nTCPops,
				new SingleUseCallback(() => { SingleUseCallback<bool>.Invoke(onComplete, conditionMet); })
				);
		}
	}

	public bool ReplaceDataForLastUIElement(string prefabId, object newParam)
	{
		int i = _tcStack.Count;
		bool foundElement = false;
		// Searches collections from the top down and stops at the first one holding a matching
		// element.
		while (--i >= 0 && foundElement == false)
		{
			foundElement = _tcStack[i].ForLastUIElementDo(prefabId, (UIElementsManager.ElementController e) => { e.ReplaceData(newParam);});
		}

		return foundElement;
	}

	public void CloseLastUIElement(string prefabId)
	{
		int i = _tcStack.Count;
		while (--i >= 0 && _tcStack[i].ForLastUIElementDo(prefabId, (UIElementsManager.ElementController e) => { e.Close();}) == false)
			;
	}
	
	public UIElementsManager.ElementController PriorityPeekAtCurrentTendril(int offset = 0)
	{
		TendrilCollection tc = Current;
		return tc != null ? tc.GetElementByPriorityOffset(offset) : null;
	}

	/// <summary>
	/// Empty collections are popped only when an element actually took the back key.
	/// </summary>
	public void OnBack()
	{
		TendrilCollection tc = Current;

		if (tc != null  &&  tc.OnBack() == true)
		{
			PopNavigableEmptyTendrilCollections();
		}
	}

	public void OnUpdate()
	{
		for (int i = 0; i < _tcStack.Count; ++i)
		{
			// Hibernated collections are skipped, so after SetStackStates only the top one
			// updates.
			if (_tcStack[i].IsAwake)
			{
				_tcStack[i].OnUpdate();
			}
		}
	}

	private void SetStackStates(SingleUseCallback onVisibleTCWoken = null)
	{
		if (_tcStack.Count > 0)
		{
			int count = _tcStack.Count - 1;

			_tcStack[count--].Wake(onVisibleTCWoken);

			for(; count >= 0; --count)
			{
				_tcStack[count].Hibernate();
			}
		}
		else
		{
			SingleUseCallback.Invoke(onVisibleTCWoken);
		}
	}

	private List<TendrilCollection> _tcStack = new List<TendrilCollection>();
}
}
