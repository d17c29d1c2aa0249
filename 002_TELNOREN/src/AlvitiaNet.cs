/*
 * Builds, owns and drives the network layer: an event manager, an endpoint, a transaction engine
 * and a socket engine. Calls must come in this order: Setup, then Start, then
 * SetupServerEnvironment, which reads the config stored by Start, then Update once per frame.
 * Update also polls Unity's Application.internetReachability on a timer and keeps the result for
 * NetworkReachability. Teardown releases the components in the reverse of their creation order and
 * sets the fields to null.
 */
using UnityEngine;
using System.Net.Sockets;

public sealed class AlvitiaNet
{
	private enum AlvitiaNetState
	{
		Normal,
		Stalled
	}

	private AlvitiaNetConfig _config;

	private AlvitiaEndpoint _endpoint;

	private AlvitiaEventManager _eventManager;

	private AlvitiaTransactionEngine 	_transactionEngine;

	private AlvitiaSocketEngine _socketEngine;

	/// <summary>
	/// Counts down in seconds until the next reachability check and is refilled by
	/// config.reachabilityTimeout.
	/// </summary>
	private float _reachabiliyTimer;

	private AlvitiaReachability _currentReachability;

	public AlvitiaNet()
	{
	}

	public AlvitiaEndpoint Endpoint
	{
		get { return this._endpoint; }
	}

	public AlvitiaReachability NetworkReachability
	{
		get { return this._currentReachability; }
	}

	public AlvitiaEventManager EventManager
	{
		get { return this._eventManager; }
	}
	
	public AlvitiaTransactionEngine TransactionEngine
	{
		get { return this._transactionEngine; }
	}

	public AlvitiaSocketEngine SocketEngine
	{
		get { return this._socketEngine; }
	}
	
	public void Setup()
	{
		this._currentReachability = AlvitiaReachability.Unknown;
		// Starting at 0 means the first Update with a positive dt checks reachability at once.
		this._reachabiliyTimer = 0;

		_eventManager = new AlvitiaEventManager();
		_eventManager.Setup();

		_endpoint = new AlvitiaEndpoint();

		this._transactionEngine = new AlvitiaTransactionEngine();
		// The event manager and the endpoint have to exist first, because the transaction engine
		// receives both in its Setup.
		this._transactionEngine.Setup(this._eventManager, this._endpoint);

		this._socketEngine = new AlvitiaSocketEngine();
		this._socketEngine.Setup();
	}

	public void Start(AlvitiaNetConfig config)
	{
		this._config = config;
		this._transactionEngine.Start(config);
		this._socketEngine.Start(config);
	}

	public void SetupServerEnvironment(string serverEnvironment)
	{
		this._endpoint.Setup(serverEnvironment, this._config.envConfigFilePath);
	}
	
	public void Teardown()
	{
		this._socketEngine.Teardown();
		this._socketEngine = null;

		this._transactionEngine.Teardown();
		this._transactionEngine = null;

		this._endpoint.Teardown();
		this._endpoint = null;

		this._eventManager.Teardown();
		this._eventManager = null;
	}

	public void Update(float dt)
	{
		this._eventManager.Update();
		this._reachabiliyTimer -= dt;

		// Adding the timeout instead of resetting keeps the period steady: with a timeout of 2 and
		// a dt of 0.5, the timer goes -0.5 then 1.5, 1.0, 0.5, 0.0, -0.5, so a check runs every
		// fourth frame after the first.
		if (_reachabiliyTimer < 0)
		{
			_reachabiliyTimer += this._config.reachabilityTimeout;
			this.RecheckReachability();
		}

		this._transactionEngine.Update(dt);
		this._socketEngine.Update(dt);
	}
	
	private void RecheckReachability()
	{
		UnityEngine.NetworkReachability currentReachability = Application.internetReachability;

		// Direct cast, so AlvitiaReachability must keep the same numeric values as
		// UnityEngine.NetworkReachability.
		AlvitiaReachability reachability = (AlvitiaReachability)currentReachability;

		if (reachability != this._currentReachability)
		{
			this._currentReachability = reachability;
		}
	}
}
