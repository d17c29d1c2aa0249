/*
 * An object that can receive back input, ranked by an integer priority.
 */
namespace UISystem
{
	public interface IInputReceiver
	{
		int InputReceiverPriority
		{
			get;
		}

		void OnBack();
	}
}
