/*
 * Event arguments wrapping the conflict result SDK.MultiDeviceAuth raises after a precondition
 * failure.
 */
using System;

namespace TELNOREN
{
	public class MultiDeviceAccountConflictEvent : System.EventArgs
	{
		public Json.Value Response { get { return _response; } }
		public MultiDeviceAccountConflictEvent(Json.Value response) {
			_response = response;
		}

		private Json.Value _response;
	}
}
