/*
 * Logs in with a retry loop. A status message is queued in Setup. Update starts a login when one
 * is wanted and the timer has gone below zero, and the callback either finishes the phase or asks
 * for another try. The type is marked obsolete with the error flag, so any reference to it fails
 * to compile.
 */
using UnityEngine;

[System.Obsolete("", true)]
public class PhaseUserAuth : Phase
{
	static readonly float AuthRetryDelay = 3f;

	private Phase.PhaseResponse	_result;
	private bool				_shouldTryLogin;
	private float				_loginTimer;

	public PhaseUserAuth()
	{
	}

	public override void Setup(BaseApp hostApp)
	{
		hostApp.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Logging in..."));

		_loginTimer = 0f;
		_result = Phase.PhaseResponse.Normal;
		_shouldTryLogin = true;
	}

	public override void Teardown(BaseApp hostApp)
	{
	}

	public override Phase.PhaseResponse Update(BaseApp hostApp)
	{
		// The timer starts at 0, so the first login happens on the second Update. Each attempt
		// resets the timer to 3 seconds, so a retry after a failure waits until about 3 seconds
		// have passed since the previous attempt began.
		if (_shouldTryLogin && (_loginTimer < 0f))
		{
			_loginTimer = AuthRetryDelay;
			_shouldTryLogin = false;
			hostApp.GetNetworkManager().Login(HandleLogin);

			LoggingManager.Log("--- Start Login ---");
		}

		_loginTimer -= Time.deltaTime;

		return _result;
	}

	private void HandleLogin(AlvitiaHTTPCode statusCode, string error, Json.Value servResponse)
	{
		string serv_response_str = Json.Writer.Write(servResponse);
		LoggingManager.Log("--- Login " + statusCode + ": " + serv_response_str + (string.IsNullOrEmpty(error) ? string.Empty : error) + " ---");

		// Success means the error is empty. Any error text triggers a retry.
		if (string.IsNullOrEmpty(error))
        {
            _result = Phase.PhaseResponse.Finished;
        }
		else
		{
			_shouldTryLogin = true;
		}
	}
}
