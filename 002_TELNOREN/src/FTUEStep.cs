/*
 * One FTUE step. It is loaded from a JSON Value, matched by IsTriggered, and run by PerformStep,
 * which reports back through onCompletion. GetChildSteps exposes any nested steps.
 */
using Json;
using System;
using System.Collections.Generic;

public interface FTUEStep
{
	string Trigger
	{
		get;
	}

	string SeenFlag
	{
		get;
	}

	string TempSeenFlag
	{
		get;
	}

	string[] NotSeenFlag
	{
		get;
	}

	string[] RequiredSeenFlag
	{
		get;
	}

	bool MarkAsSeen
	{
		get;
	}

	FTUEAction Action
	{
		get;
	}

	void PerformStep(RalveRen app, object param, Action onCompletion);

	void Load(Value v);

	bool IsTriggered(string trigger, object param);

	List<FTUEStep> GetChildSteps();
}
