// Stand-in for the Google Play Games plug-in's signed-in player (namespace GooglePlayGames): one local
// player whose sign-in succeeds at once while the device keeps them signed in. After the player signs out,
// a sign-in shows the plug-in's sign-in prompt (the object "PlayGamesSignIn"), which waits for the
// player's answer: `call PlayGamesSignIn OnSignIn` or `call PlayGamesSignIn OnCancel`. Its id is made
// from the device id of the run, so the same run folder signs in as the same player.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		private bool _authenticated;

		public string userName { get { return "Local Player"; } }
		public string id { get { return "g" + SystemInfo.deviceUniqueIdentifier; } }
		public bool isFriend { get { return false; } }
		public UserState state { get { return _authenticated ? UserState.Online : UserState.Offline; } }
		public Texture2D image { get { return null; } }
		public IUserProfile[] friends { get { return new IUserProfile[0]; } }
		public bool authenticated { get { return _authenticated; } }
		public bool underage { get { return false; } }

		private bool _signedOut;

		public void Authenticate(Action<bool> callback)
		{
			Authenticate((bool ok, string error) => { if (callback != null) callback(ok); });
		}

		public void Authenticate(Action<bool, string> callback)
		{
			if (_signedOut)
			{
				PlayGamesSignInPrompt.Show(this, callback);
				return;
			}
			Answer(true, callback);
		}

		/// <summary>The sign-in's answer: signed in, or the player declined.</summary>
		internal void Answer(bool signedIn, Action<bool, string> callback)
		{
			_authenticated = signedIn;
			_signedOut = !signedIn;
			if (callback != null)
			{
				callback(signedIn, signedIn ? null : "sign-in cancelled");
			}
		}

		public void LoadFriends(Action<bool> callback)
		{
			if (callback != null)
			{
				callback(_authenticated);
			}
		}

		internal void SignOut()
		{
			_authenticated = false;
			_signedOut = true;
		}
	}
}
