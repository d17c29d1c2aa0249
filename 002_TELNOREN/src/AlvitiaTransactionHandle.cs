/*
 * Handle to a transaction that exposes its ID, progress and completion, and offers Abort and
 * Retry.
 */
using System;

public interface AlvitiaTransactionHandle
{
	string ID
	{
		get;
	}

	float Progress
	{
		get;
	}

	bool IsDone
	{
		get;
	}

	void Abort();

	void Retry();
}
