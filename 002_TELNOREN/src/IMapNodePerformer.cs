/*
 * Map node performer that is entered and left, and whose Perform returns an IEnumerator.
 */
using System.Collections;

public interface IMapNodePerformer
{
	void Enter();

	void Leave();

	IEnumerator Perform();
}
