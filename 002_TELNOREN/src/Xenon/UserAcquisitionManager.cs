/*
 * Forwards app, tutorial, purchase and registration tracking calls to a list of user-acquisition
 * providers. The constructor fills that list with an Adjust provider and then a Facebook provider,
 * and every public tracking method loops over the list in that order. Tutorial start and tutorial
 * completion are forwarded at most once per manager instance, guarded by a private flag object.
 * Teardown tears down each provider and empties the list, so later tracking calls loop over
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

namespace Xenon
{
	public class UserAcquisitionManager
	{
		/// <summary>
		/// One-shot flags that stop the tutorial events from being forwarded more than once for
		/// this manager.
		/// </summary>
		class TrackState
		{
			public bool HasTutorialStarted = false;
			public bool HasTutorialEnded = false;
		}

		private string _adjustId;
		private string _facebookAppId;
		private bool _testMode;

		private TrackState _trackState = new TrackState();
		List<IUserAcquisitionProvider> managers = new List<IUserAcquisitionProvider>();

		public UserAcquisitionManager(string adjustId, string facebookAppId, bool testMode)
		{
			_adjustId = adjustId;
			_facebookAppId = facebookAppId;
			_testMode = testMode;

			// Wraps the static logging callback as the Facebook init delegate that the Facebook
			// provider receives.
			var onFbInitComplete = new Facebook.Unity.InitDelegate(OnFacebookInitComplete);

			// Adding order fixes the call order: Adjust always receives each event before
			// Facebook.
			managers.Add(new UAProviderAdjust(_adjustId, _testMode));
			managers.Add(new UAProviderFacebook(_facebookAppId, onFbInitComplete));
		}

		public void OnApplicationPause(bool pause)
		{
			foreach (IUserAcquisitionProvider mgr in managers)
			{
				mgr.OnApplicationPause(pause);
			}
		}

		/// <summary>
		/// valueToSum defaults to 0 and dict to null; both are passed through unchanged to every
		/// provider.
		/// </summary>
		public void TrackAppEvent(string eventName, float valueToSum = 0, Dictionary<string, object> dict = null)
		{
			foreach (IUserAcquisitionProvider mgr in managers)
			{
				mgr.TrackAppEvent(eventName, valueToSum, dict);
			}
		}

		public void TrackAppLaunch()
		{
			foreach (IUserAcquisitionProvider mgr in managers)
			{
				mgr.TrackAppLaunch();
			}
		}

		/// <summary>
		/// The flag is set before any provider is called, so a second call returns early even if
		/// the first loop did not finish.
		/// </summary>
		public void TrackTutorialComplete()
		{
			if (_trackState.HasTutorialEnded)
			{
				return;
			}

			_trackState.HasTutorialEnded = true;

			foreach(IUserAcquisitionProvider mgr in managers)
			{
				mgr.TrackTutorialComplete();
			}
		}

		public void TrackTutorialStart()
		{
			if (_trackState.HasTutorialStarted)
			{
				return;
			}

			_trackState.HasTutorialStarted = true;

			foreach(IUserAcquisitionProvider mgr in managers)
			{
				mgr.TrackTutorialStart();
			}

		}

		/// <summary>
		/// logPurchase is the purchase amount, and currency defaults to "USD" when omitted.
		/// </summary>
		public void TrackPurchase(double logPurchase, string currency = "USD", Dictionary<string, object> parameters = null)
		{
			foreach (IUserAcquisitionProvider mgr in managers)
			{
				mgr.TrackPurchase(logPurchase, currency, parameters);
			}
		}

		public void TrackRegistrationMethod(string registrationMethod)
		{
			foreach (IUserAcquisitionProvider mgr in managers)
			{
				mgr.TrackRegistrationMethod(registrationMethod);
			}
		}

		public void TrackInvalidPurchase(string identifier)
		{
			foreach (IUserAcquisitionProvider mgr in managers)
			{
				mgr.TrackInvalidPurchase(identifier);
			}
		}

		/// <summary>
		/// Each provider is torn down and its slot nulled, then the list is cleared; the manager
		/// keeps working afterwards but sends events nowhere.
		/// </summary>
		public void Teardown()
		{
			for (var i = 0; i < managers.Count; i++)
			{
				managers[i].Teardown();
				managers[i] = null;
			}
			managers.Clear();
		}

    /// <summary>
    /// Static so it can be wrapped as an InitDelegate inside the constructor; it only logs.
    /// </summary>
    public static void OnFacebookInitComplete()
		{
			Debug.Log("Facebook is initialized");
		}
	}
}
