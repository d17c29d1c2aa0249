/*
 * Plays NGUI tweens when named events arrive from the app's event manager, with one configurable
 * group per event. Start registers every group's event name and OnDestroy detaches them, so the
 * groups must be configured before Start runs. HandleEvent plays each group whose name matches, so
 * one event can drive several groups. Play then finds the tweens on the target, starts those in
 * the group's tween group and fires the group's finish callbacks once the last of them completes.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Triggers UI animations from events while still respecting the EventManager paradigm.
/// </summary>
public class UIPlayTweenOnEvent : MonoBehaviour, IEventListener {
	
	/// <summary>
	/// Per-event play settings; mActive and mTweens are runtime state that Play overwrites on every
	/// run, which is why they are hidden from the inspector.
	/// </summary>
	[System.Serializable]
	public class TweenEventGroup {
		public bool forward = true;

		public string eventName;
		public int tweenGroup = 0;

		public AnimationOrTween.Direction playDirection = AnimationOrTween.Direction.Forward;
		public bool resetOnPlay = false;
		public bool resetIfDisabled = false;
		public AnimationOrTween.EnableCondition ifDisabledOnPlay = AnimationOrTween.EnableCondition.DoNothing;
		public AnimationOrTween.DisableCondition disableWhenFinished = AnimationOrTween.DisableCondition.DoNotDisable;
		public bool includeChildren = false;
		
		public List<EventDelegate> onFinished = new List<EventDelegate>();

		[HideInInspector]
		public int mActive = 0;
		[HideInInspector]
		public UITweener[] mTweens;
	}

	public List<TweenEventGroup> eventTweenGroups = null;

	public GameObject tweenTarget = null;

	void Start () {
		if ( eventTweenGroups != null)
		{
			EventManager em = RalveRen.Instance.GetEventManager();
			int eventsLength = eventTweenGroups.Count;
			for ( int i = 0; i < eventsLength; ++i )
			{
				TweenEventGroup group = eventTweenGroups[i];
				em.AddListener( this, group.eventName );
			}
		}
	}
	void OnDestroy () {
		if ( eventTweenGroups != null)
		{
			EventManager em = RalveRen.Instance.GetEventManager();
			int eventsLength = eventTweenGroups.Count;
			for ( int i = 0; i < eventsLength; ++i )
			{
				TweenEventGroup group = eventTweenGroups[i];
				em.DetachListener(this, group.eventName);
			}
		}
	}
	
	#region IEventListener implementation
	public bool HandleEvent (IEvent evt)
	{
		if (eventTweenGroups != null)
		{
			int eventsLength = eventTweenGroups.Count;
			for ( int i = 0; i < eventsLength; ++i )
			{
				TweenEventGroup group = eventTweenGroups[i];
				if(group.eventName == evt.GetName())
				{
					Play(group.forward, group);
				}
			}
		}
		return false;
	}
	#endregion

	void Play (bool forward, TweenEventGroup group)
	{
		group.mActive = 0;
		// An unset tweenTarget means the tweens on this component's own object are played.
		GameObject go = (tweenTarget == null) ? gameObject : tweenTarget;

		if (!NGUITools.GetActive(go))
		{
			// An inactive target is played only when its group asks to enable it first; otherwise
			// the event is ignored.
			if (group.ifDisabledOnPlay != AnimationOrTween.EnableCondition.EnableThenPlay) return;
			NGUITools.SetActive(go, true);
		}
		group.mTweens = group.includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>();

		if (group.mTweens.Length == 0)
		{
			if (group.disableWhenFinished != AnimationOrTween.DisableCondition.DoNotDisable)
				NGUITools.SetActive(tweenTarget, false);
		}
		else
		{
			bool activated = false;
			
			// Reverse flips the group's forward flag, so a group with forward false and Reverse
			// plays its tweens forwards.
			if (group.playDirection == AnimationOrTween.Direction.Reverse)
				forward = !forward;

			for (int i = 0, imax = group.mTweens.Length; i < imax; ++i)
			{
				UITweener tw = group.mTweens[i];

				// Only tweens whose tweenGroup equals the group's number are played, and each one
				// raises mActive; three matching tweens bring the count to 3, and group.onFinished
				// runs once, when the third finishes and the count reaches 0.
				if (tw.tweenGroup == group.tweenGroup)
				{
					if (!activated && !NGUITools.GetActive(go))
					{
						activated = true;
						NGUITools.SetActive(go, true);
					}
					++group.mActive;

					if (group.playDirection == AnimationOrTween.Direction.Toggle)
					{
						// The trailing true registers the handler as one-shot, so repeated plays
						// do not pile up callbacks on the tweener.
						EventDelegate.Add(tw.onFinished, delegate() 
						{
							if (--group.mActive == 0)
							{
								EventDelegate.Execute (group.onFinished);
							}
						}, true);
						tw.Toggle();
					}
					else
					{
						// Toggle keeps each tween's current position, but on this path a tween
						// rewinds to its start when resetOnPlay is set, or when resetIfDisabled is
						// set and the tween is disabled.
						if (group.resetOnPlay || (group.resetIfDisabled && !tw.enabled))
							tw.ResetToBeginning();
						
						EventDelegate.Add(tw.onFinished, delegate() 
						{
							if (--group.mActive == 0)
							{
								EventDelegate.Execute (group.onFinished);
							}
						}, true);
						tw.Play(forward);
					}
				}
			}
		}
	}
}
