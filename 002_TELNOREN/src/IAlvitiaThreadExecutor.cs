/// <summary>
/// Executor that accepts an AlvitiaThreadPoolJob, which is a callback paired with its state object.
/// </summary>
public interface IAlvitiaThreadExecutor
{
	void ExecuteJob(AlvitiaThreadPoolJob job);
}
