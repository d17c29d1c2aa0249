/*
 * Frame-timed choreography node. StartFrame, Frames and FrameOffsetFromStart place it in time, and
 * its callbacks receive an id, the battle model, a source performer ID and target performer IDs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IChoreographyNode
{
	string Type
	{
		get;
	}

	int StartFrame
	{
		get;
	}

	int Frames
	{
		get;
	}

	int FrameOffsetFromStart
	{
		get;
	}

	void CloneChoreographyHandle(AssetHandle<UnityEngine.Object> choreoAssetHandle);

	void OnStart(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs);

	/// <summary>
	/// framesSinceStart is a whole frame count and frameTimeSinceStart is a float time. ForceUpdate
	/// takes the same arguments.
	/// </summary>
	void OnUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart);

	void ForceUpdate(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs, int framesSinceStart, float frameTimeSinceStart);

	void OnEnd(long id, BattleModel battleModel, string sourcePerformerID, List<string> targetPerformerIDs);
}
