// Stand-in for the Swrve SDK's Unity component (global class SwrveComponent): the component that
// sits on the boot object, holds the SDK's settings (Config) and the SDK object, and starts the SDK.
// Nothing is sent anywhere: Init only starts the local SDK object, which records what it is given.
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
	private static SwrveComponent _instance;

	/// <summary>Settings read by Init; the game fills them in before Init.</summary>
	public SwrveConfig Config = new SwrveConfig();

	/// <summary>The SDK object; its listeners may be set before Init.</summary>
	public SwrveSDK SDK = new SwrveSDK();

	/// <summary>The component in the scene: the last one awakened, else the first one found.</summary>
	public static SwrveComponent Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(SwrveComponent)) as SwrveComponent;
			}
			return _instance;
		}
	}

	protected virtual void Awake()
	{
		_instance = this;
	}

	public void Init(int appId, string apiKey)
	{
		SDK.Init(appId, apiKey, Config);
	}
}
