/*
 * Event arguments wrapping a JSON response for SDK's OnSimultaneousAccountAccess handler.
 */
using System;

namespace TELNOREN
{
	public class SimultaneousAccountAccessEvent : System.EventArgs
	{
		public Json.Value Response { get { return _response; } }
		public SimultaneousAccountAccessEvent(Json.Value response) {
			_response = response;
		}

		private Json.Value _response;
	}
}
