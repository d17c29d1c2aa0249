/*
 * Plays choreography timelines for battle performers as a queue. Play appends a state, but only
 * the head state (index 0) advances; when the head ends, OnEnd removes it and starts the next
 * state from frame zero. Each Update scales elapsed time by the player's animation speed and turns
 * it into whole animation frames, then fires node starts, updates, the performer move and node
 * ends for the frames crossed since the last tick. A tool frame broadcast instead jumps the head
 * to a given frame, ending the nodes it leaves and starting the nodes it enters. Every finished or
 * cut-off performance raises a completion event that carries its id.
 */
using System.Collections.Generic;
using UnityEngine;

public class PerformancePlayerView : UnityEngine.MonoBehaviour, IEventListener
{
	private BattleModel _battleModel;
	/// <summary>
	/// Seconds of playback for the head state, already scaled by animation speed. It becomes frames
	/// when multiplied by the animation framerate, and it resets to zero whenever a new head
	/// starts.
	/// </summary>
	private float _ticker;
	/// <summary>
	/// Queue of pending performances; only element 0 plays while the others wait. It is null after
	/// Teardown.
	/// </summary>
	private List<PerformerPlayerState> _states;


	public static readonly string PerformanceCompletedEvent = "PerformanceCompletedEvent";
	public static readonly string DrawPerformacePlayerViewStats = "DrawPerformacePlayerViewStats";


	public float Ticker { get { return _ticker; } }
	public List<PerformerPlayerState> States { get { return _states; } }

	/// <summary>
	/// True while any performance is queued, whether it is playing or waiting.
	/// </summary>
	public bool IsPlaying
	{
		get { return _states.Count > 0; }
	}

	protected void Awake()
	{
		// Starts disabled so Update cannot run before Setup has created the state list; Play
		// enables the component.
		enabled = false;
	}

	public void Setup(BattleModel battleModel)
	{
		_battleModel = battleModel;
		_states = new List<PerformerPlayerState>();
		_battleModel.EventManager.AddListener(this, ChoreographyToolManager.ChoreographyToolFrameBroadcast);
		_battleModel.EventManager.AddListener(this, ChoreographyToolManager.ChoreographyToolInterruptChoregraphy);
		_battleModel.EventManager.AddListener(this, BattleManager.CombatFinishEvent);
	}

	/// <summary>
	/// Can be called more than once because it checks each field before use. It is reached from
	/// OnDestroy, from the combat finish event, or directly.
	/// </summary>
	public void Teardown()
	{
		if(_battleModel != null && _battleModel.EventManager != null)
		{
			_battleModel.EventManager.DetachListener(this, ChoreographyToolManager.ChoreographyToolInterruptChoregraphy);
			_battleModel.EventManager.DetachListener(this, ChoreographyToolManager.ChoreographyToolFrameBroadcast);
			_battleModel.EventManager.DetachListener(this, BattleManager.CombatFinishEvent);
		}

		if (_states != null)
		{
			_states.Clear();
			_states = null;
		}

		_battleModel = null;
		enabled = false;
	}


	public void Play(
		long id,
		ChoreographyTimeline timeline,
		AssetHandle<Object> choreoHandle,
		string sourcePerformerID,
		List<string> targetPerformerIDs,
		bool useCinematicCameras,
		bool force = false)
	{
		// With force, the current head is ended before the new state is queued: its remaining
		// nodes get OnEnd and its completion event fires.
		if (force)
		{
			OnEnd();
		}

		// The ticker restarts only when the queue is empty; otherwise it belongs to the playing
		// head, and the new state waits behind it.
		if (_states.Count == 0)
		{
			_ticker = 0;
		}

		PerformerPlayerState state = new PerformerPlayerState();
		state.id = id;
		state.timeline = timeline;
		state.sourcePerformerID = sourcePerformerID;
		state.targetPerformerIDs = targetPerformerIDs;
		state.useCinematicCameras = useCinematicCameras;

		// determine the duration key place from the timeline
		state.duration = 0;
		// Duration is the largest StartFrame + Frames over all nodes. For example, nodes at (start
		// 0, 10 frames) and (start 5, 20 frames) give 25. Each node also clones the shared
		// choreography handle here. An empty timeline gets duration 0, so the first Update that
		// advances ends it.
		for (int i = 0, l = state.timeline.Nodes.Count; i < l; ++i)
		{
			IChoreographyNode node = state.timeline.Nodes[i];
			node.CloneChoreographyHandle(choreoHandle);

			int endFrame = node.StartFrame + node.Frames;
			if (endFrame > state.duration)
			{
				state.duration = endFrame;
			}
		}

		_states.Add(state);

		// The position is computed for the head state, which is not the state just added if others
		// were already queued.
		DetermineNextPerformerPosition();
		// Frame-zero starts fire here only when the new state became the head; a state that is
		// waiting gets them later from OnEnd.
		if (_states.Count == 1)
		{
			CallFrameZeroOnStarts();
		}

		enabled = true;
	}

	public void Stop(bool force = false)
	{
		if(force)
		{
			OnEnd();
		}
		else
		{
			// Without force the head is kept where it is and only its playback stops.
			enabled = false;
		}
	}

	/// <summary>
	/// Returns false for every event. A combat finish tears this view down. A frame broadcast must
	/// carry a ScrubInjection. An interrupt ends the head and resets the battle's animation speed
	/// modifier.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		string Name = evt.GetName();
		if (Name == BattleManager.CombatFinishEvent)
		{
			Teardown();
		}
		else if(Name == ChoreographyToolManager.ChoreographyToolFrameBroadcast)
		{
			ScrubInjection injection = evt.GetData() as ScrubInjection;
			ForceUpdateToFrame(injection.frame);
		}
		else if (Name == ChoreographyToolManager.ChoreographyToolInterruptChoregraphy)
		{
			OnEnd();
			_battleModel.ResetAnimationSpeedModifier();
		}
	
		return false;
	}
	
	/// <summary>
	/// Averages the current origin points of all targets. For example, targets at (0,0,0) and
	/// (4,0,2) give (2,0,1); a single target gives its own point; an empty list gives Vector3.zero.
	/// Each target is read without a null check.
	/// </summary>
	private Vector3 CalculateTargetBarycenter(PerformerPlayerState state, TacticalPerformer source)
	{
		// find target position
		Vector3 barycenter = Vector3.zero;
		int targetCount = 0;
		for (int i = 0, l = state.targetPerformerIDs.Count; i < l; ++i)
		{
			string targetID = state.targetPerformerIDs[i];
			TacticalPerformer target = _battleModel.GetPerformerByIdInCurrentLayout(targetID, false);
			barycenter += target.CurrentOriginPoint;
			targetCount++;
		}

		if (targetCount > 1)
		{
			barycenter /= targetCount;
		}

		return barycenter;
	}


	/// <summary>
	/// Computes where the head's source performer should stand and face at the current ticker and
	/// stores that pose through RequestMoveTo. The transform changes only later, in MovePerformer,
	/// after the node starts and updates have run.
	/// </summary>
	private void DetermineNextPerformerPosition()
	{
		if(_states.Count == 0 || _battleModel == null || _battleModel.EncounterNodes == null)
		{
			return;
		}

		// update everything positionally
		PerformerPlayerState currState = _states[0];

		TacticalEncounterLayout layout = _battleModel.EncounterNodes.SelectedLayout;

		if (currState != null)
		{
			// Only the move request below is guarded against a missing source.
			TacticalPerformer source = _battleModel.GetPerformerByIdInCurrentLayout(currState.sourcePerformerID, false);
			Vector3 barycenter = CalculateTargetBarycenter(currState, source);


			Vector3 pos = ChoreographyTimelineHelpers.GetCharacterPositionDuringFrame(
				layout,
				_battleModel.GlobalConfig,
				source,
				currState.timeline,
				barycenter,
				_ticker);


			Vector3 facing = ChoreographyTimelineHelpers.GetCharacterFacingDuringFrame(
				layout,
				_battleModel.GlobalConfig,
				source,
				currState.timeline,
				barycenter,
				pos,
				_ticker);

			if (source != null)
			{
				source.RequestMoveTo(pos, facing);
			}
		}
	}

	/// <summary>
	/// Applies the pose stored by the last DetermineNextPerformerPosition to the source performer's
	/// transform.
	/// </summary>
	private void MovePerformer()
	{
		if(_states.Count == 0)
		{
			return;
		}

		// update everything positionally
		PerformerPlayerState currState = _states[0];
		TacticalPerformer source = _battleModel.GetPerformerByIdInCurrentLayout(currState.sourcePerformerID, false);

		if (source != null)
		{
			source.RequestMoveToNext();
		}
	}


	/// <summary>
	/// playback the performance
	/// </summary>
	protected void Update()
	{
		if (_states.Count == 0)
		{
			return;
		}


        
		// A speed of zero freezes playback: the ticker does not advance and no callbacks run.
		float speed = _battleModel.GetPlayerCalculatedAnimationSpeed();
		if (speed == 0.0f)
		{
			return;
		}

		float frameOldFloat = _ticker;
		// Frames are floor(seconds × AnimationFramerate). With a framerate of 30, a tick from 0.09
		// s to 0.11 s gives frameOld 2 and frameNew 3, so callbacks keyed to frame 3 fire exactly
		// once.
		_ticker += Time.deltaTime * speed;

		float frameOldFloat1 = frameOldFloat * CharacterAnimationController.AnimationFramerate;
		float frameNewFloat = _ticker * CharacterAnimationController.AnimationFramerate;

		int frameOld = Mathf.FloorToInt(frameOldFloat1);
		int frameNew = Mathf.FloorToInt(frameNewFloat);

		// update everything positionally
		DetermineNextPerformerPosition();



		// call on starts
		// call on starts for changing boundaries
		CallOnStartsForFrameBoundary(frameOld, frameNew);

		// call on updates for non-changing boundaries
		CallOnUpdatesForNodesWithin(frameOld, frameNew, frameNewFloat);

		// The performer moves after starts and updates have run and before ends fire.
		MovePerformer();

		// call on ends for end bondaries
		CallOnEndsForFrameBoundary(frameOld, frameNew);

		// wrap up animations that have no playback
		if (frameNew >= (_states[0]).duration)
		{
			// The head ends once the frame reaches its duration. If another state is queued, it
			// starts at frame zero and any overshoot of the ticker is dropped.
			OnEnd();
		}
	}

	private void ForceUpdateToFrame(int frame)
	{
		if (_states.Count == 0)
		{
			return;
		}
		
		// The 0.001 nudge keeps floor(ticker × framerate) from landing just below the target
		// through float rounding, so frame 3 maps back to 3 rather than 2.
		float newTicker = (frame + 0.001f) / CharacterAnimationController.AnimationFramerate;

		if (_ticker != newTicker)
		{
			// The previous frame is read before the ticker moves. Nodes that held the old frame
			// but not the new one get OnEnd first, then nodes that hold the new frame but not the
			// old one get OnStart, and then every node covering the new frame is force-updated.
			int prevFrame = Mathf.FloorToInt(_ticker * CharacterAnimationController.AnimationFramerate);


			_ticker = newTicker;

			// call on ends for invalid entities
			CallAllOnEndsForNodesContainingButNotContaining(prevFrame, frame);

			// update everything near / around intended playback
			DetermineNextPerformerPosition();

			// A jump to frame 0 also fires the starts keyed at StartFrame + FrameOffsetFromStart
			// == 0, the same set a new head receives.
			if (frame == 0)
			{
				CallFrameZeroOnStarts();
			}

			// call on starts for valid frames
			CallAllOnStartsForNodesContainingButNotContaining(frame, prevFrame);

			// call on updates for force update of entities
			CallAllForceUpdatesForNodesContaining(frame);

			MovePerformer();
		}
	}

	public void ForceStop()
	{
		OnEnd();
	}

	/// <summary>
	/// Does nothing on an empty queue. Otherwise every node whose end lies after the current frame
	/// gets OnEnd, including nodes that have not started yet. The head is then removed; if another
	/// state remains it starts at frame zero, and only after that does the completion event for the
	/// removed id fire.
	/// </summary>
	private void OnEnd()
	{
		if(_states.Count == 0)
		{
			return;
		}

		int prevFrame = Mathf.FloorToInt(_ticker * CharacterAnimationController.AnimationFramerate);
		CallAllOnEndsAfter(prevFrame);

		PerformerPlayerState currState = _states[0];
		_states.RemoveAt(0);
		if(_states.Count != 0)
		{
			_ticker = 0;
			CallFrameZeroOnStarts();
		}

		_battleModel.EventManager.TriggerEvent(new ObjectEvent(PerformanceCompletedEvent, currState.id));
	}

	protected void OnDestroy()
	{
		Teardown();
	}
	
	private void CallFrameZeroOnStarts()
	{
		if(_states.Count == 0)
		{
			return;
		}

		PerformerPlayerState currState = _states[0];
		List<IChoreographyNode> nodes = currState.timeline.Nodes;

		for (int i = 0, l = nodes.Count; i < l; ++i)
		{
			IChoreographyNode node = nodes[i];
			int nodeFrameStart = node.StartFrame;
			int nodeFrameDelta = node.FrameOffsetFromStart;
			
			// Camera animation nodes are skipped by every callback helper when the state does not
			// use cinematic cameras.
			if (currState.useCinematicCameras == false && node is ChoreographyNodeCameraAnimation)
			{
				continue;
			}

			if (nodeFrameStart + nodeFrameDelta == 0)
			{
				node.OnStart(currState.id, _battleModel, currState.sourcePerformerID, currState.targetPerformerIDs);
			}
		}
	}
	/// <summary>
	/// The node must contain "valid" and must not contain "invalid". A zero-length node contains
	/// only its StartFrame; any other node covers [StartFrame, StartFrame + Frames). For example,
	/// for a node at 5 with 10 frames, a jump from 8 to 20 passes (8, 20): 8 is inside and 20 is
	/// not, so OnEnd fires.
	/// </summary>
	private void CallAllOnEndsForNodesContainingButNotContaining(int valid, int invalid)
	{
		PerformerPlayerState currState = _states[0];
		List<IChoreographyNode> nodes = currState.timeline.Nodes;
		
		for (int i = 0, l = nodes.Count; i < l; ++i)
		{
			IChoreographyNode node = nodes[i];

			int nodeFrameStart = node.StartFrame;
			int nodeFrameEnd = nodeFrameStart + node.Frames;

			if (currState.useCinematicCameras == false && node is ChoreographyNodeCameraAnimation)
			{
				continue;
			}

			bool shouldCall = false;

			if (nodeFrameStart == nodeFrameEnd)
			{
				shouldCall = valid == nodeFrameStart && invalid != nodeFrameStart;
			}
			else
			{
				shouldCall = (valid >= nodeFrameStart && valid < nodeFrameEnd &&
							  (invalid < nodeFrameStart || invalid >= nodeFrameEnd));
			}
			
			if (shouldCall)
			{
				node.OnEnd(currState.id, _battleModel, currState.sourcePerformerID, currState.targetPerformerIDs);
			}
		}
	}
	/// <summary>
	/// Uses the same containment test; the caller passes (new, previous) frames. A jump from 20 to
	/// 8 starts the node covering 5 to 15. This test does not use FrameOffsetFromStart, while the
	/// tick-driven start does.
	/// </summary>
	private void CallAllOnStartsForNodesContainingButNotContaining(int valid, int invalid)
	{
		PerformerPlayerState currState = _states[0];
		List<IChoreographyNode> nodes = currState.timeline.Nodes;
		
		for (int i = 0, l = nodes.Count; i < l; ++i)
		{
			IChoreographyNode node = nodes[i];

			int nodeFrameStart = node.StartFrame;
			int nodeFrameEnd = nodeFrameStart + node.Frames;
			
			if (currState.useCinematicCameras == false && node is ChoreographyNodeCameraAnimation)
			{
				continue;
			}

			bool shouldCall = false;

			if (nodeFrameStart == nodeFrameEnd)
			{
				shouldCall = valid == nodeFrameStart && invalid != nodeFrameStart;
			}
			else
			{
				shouldCall = (valid >= nodeFrameStart && valid < nodeFrameEnd &&
							  (invalid < nodeFrameStart || invalid >= nodeFrameEnd));
			}

			
			if (shouldCall)
			{
				node.OnStart(currState.id, _battleModel, currState.sourcePerformerID, currState.targetPerformerIDs);
			}
		}
	}
	/// <summary>
	/// For a node that is not zero-length, the range begins at StartFrame + FrameOffsetFromStart.
	/// Both frame arguments are relative to StartFrame, so frame 12 for a node at 5 passes 7.
	/// </summary>
	private void CallAllForceUpdatesForNodesContaining(int valid)
	{
		PerformerPlayerState currState = _states[0];
		List<IChoreographyNode> nodes = currState.timeline.Nodes;
		
		for (int i = 0, l = nodes.Count; i < l; ++i)
		{
			IChoreographyNode node = nodes[i];

			int nodeFrameStart = node.StartFrame;
			int nodeFrameEnd = nodeFrameStart + node.Frames;
			
			if(currState.useCinematicCameras == false && node is ChoreographyNodeCameraAnimation)
			{
				continue;
			}

			bool shouldCall = false;

			if (nodeFrameStart == nodeFrameEnd)
			{
				shouldCall = valid == nodeFrameStart;
			}
			else
			{
				shouldCall = (valid >= nodeFrameStart + node.FrameOffsetFromStart && valid < nodeFrameEnd );
			}

			if (shouldCall)
			{
				node.ForceUpdate(currState.id, _battleModel, currState.sourcePerformerID, currState.targetPerformerIDs, valid - nodeFrameStart, valid - nodeFrameStart);
			}
		}
	}
	/// <summary>
	/// A node starts on the tick that crosses StartFrame + FrameOffsetFromStart: the old frame is
	/// below that point and the new frame is at or above it. A tick that skips several frames still
	/// fires the start exactly once.
	/// </summary>
	private void CallOnStartsForFrameBoundary(int oldFrame, int newFrame)
	{
		PerformerPlayerState currState = _states[0];
		List<IChoreographyNode> nodes = currState.timeline.Nodes;
		
		for (int i = 0, l = nodes.Count; i < l; ++i)
		{
			IChoreographyNode node = nodes[i];
			int nodeFrameStart = node.StartFrame;
			int nodeFrameDelta = node.FrameOffsetFromStart;
			
			if (currState.useCinematicCameras == false && node is ChoreographyNodeCameraAnimation)
			{
				continue;
			}

			if (oldFrame < nodeFrameStart + nodeFrameDelta && newFrame >= nodeFrameStart + nodeFrameDelta)
			{
				node.OnStart(currState.id, _battleModel, currState.sourcePerformerID, currState.targetPerformerIDs);
			}
		}
		
	}
	/// <summary>
	/// Calls OnUpdate for each node whose range [StartFrame, StartFrame + Frames) overlaps the tick
	/// from oldFrame to newFrame, including the ticks on which it starts and ends. The values
	/// passed are relative to StartFrame; for example, new frame 7.4 for a node at 5 passes 2 and
	/// 2.4.
	/// </summary>
	private void CallOnUpdatesForNodesWithin(int oldFrame, int newFrame, float newFrameTime)
	{
		PerformerPlayerState currState = _states[0];
		List<IChoreographyNode> nodes = currState.timeline.Nodes;
		
		for (int i = 0, l = nodes.Count; i < l; ++i)
		{
			IChoreographyNode node = nodes[i];
			int nodeFrameStart = node.StartFrame;
			int nodeFrameEnd = nodeFrameStart + node.Frames;
			
			if (currState.useCinematicCameras == false && node is ChoreographyNodeCameraAnimation)
			{
				continue;
			}

			if (oldFrame < nodeFrameEnd && newFrame >= nodeFrameStart)
			{
				node.OnUpdate(currState.id, _battleModel, currState.sourcePerformerID, currState.targetPerformerIDs, newFrame - nodeFrameStart, newFrameTime - nodeFrameStart);
			}
		}
		
	}
	/// <summary>
	/// A node ends on the tick that crosses StartFrame + Frames. A node at 5 with 10 frames ends
	/// when a tick moves from 14 to 15 or beyond.
	/// </summary>
	private void CallOnEndsForFrameBoundary(int oldFrame, int newFrame)
	{
		PerformerPlayerState currState = _states[0];
		List<IChoreographyNode> nodes = currState.timeline.Nodes;
		
		for (int i = 0, l = nodes.Count; i < l; ++i)
		{
			IChoreographyNode node = nodes[i];
			int nodeFrameStart = node.StartFrame;
			int nodeFrameEnd = nodeFrameStart + node.Frames;
			
			if (currState.useCinematicCameras == false && node is ChoreographyNodeCameraAnimation)
			{
				continue;
			}

			if (oldFrame < nodeFrameEnd && newFrame >= nodeFrameEnd)
			{
				node.OnEnd(currState.id, _battleModel, currState.sourcePerformerID, currState.targetPerformerIDs);
			}
		}
		
	}
	/// <summary>
	/// Ends each node whose end lies after currentFrame, whether or not that node has started.
	/// </summary>
	private void CallAllOnEndsAfter(int currentFrame)
	{
		PerformerPlayerState currState = _states[0];
		List<IChoreographyNode> nodes = currState.timeline.Nodes;
		
		for (int i = 0, l = nodes.Count; i < l; ++i)
		{
			IChoreographyNode node = nodes[i];

			int nodeFrameStart = node.StartFrame;
			int nodeFrameEnd = nodeFrameStart + node.Frames;
			
			if (currState.useCinematicCameras == false && node is ChoreographyNodeCameraAnimation)
			{
				continue;
			}

			if (currentFrame < nodeFrameEnd)
			{
				node.OnEnd(currState.id, _battleModel, currState.sourcePerformerID, currState.targetPerformerIDs);
			}
		}
	}

	/// <summary>
	/// One queued performance. Duration is in frames, and id is the value the completion event
	/// reports.
	/// </summary>
	public class PerformerPlayerState
	{
		public long id;
		public int duration;
		public string sourcePerformerID;
		public List<string> targetPerformerIDs;
		public ChoreographyTimeline timeline;
		public bool useCinematicCameras;
	}

	/// <summary>
	/// Data for a tool frame broadcast; frame is an absolute frame index on the head timeline.
	/// </summary>
	public class ScrubInjection
	{
		public int frame;
	}
}
