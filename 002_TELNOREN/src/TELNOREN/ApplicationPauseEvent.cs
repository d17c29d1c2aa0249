/*
 * Event arguments carrying one flag: SDK passes true when backgrounding.
 */
using System;

namespace TELNOREN
{
	public class ApplicationPauseEvent : System.EventArgs
	{
		public bool InOrOut { get { return _inOrOut; } }
		public ApplicationPauseEvent(bool inOrOut) {
			_inOrOut = inOrOut;
		}

		private bool _inOrOut;
	}
}
