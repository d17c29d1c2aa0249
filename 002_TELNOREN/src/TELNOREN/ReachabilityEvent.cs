/*
 * Event arguments telling listeners whether the heartbeat now finds the service connected.
 */
using System;

namespace TELNOREN
{
	public class ReachabilityEvent : System.EventArgs
	{
		public bool Connected { get { return _connected; } }
		public ReachabilityEvent(bool connected) {
			_connected = connected;
		}

		private bool _connected;
	}
}
