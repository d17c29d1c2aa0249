// Stand-in for the Google Play Games plug-in's signed-in player (namespace GooglePlayGames): one local
// player whose sign-in always succeeds. Its id is made from the device id of the run, so the same run
// folder signs in as the same player.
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

		public void Authenticate(Action<bool> callback)
		{
			_authenticated = true;
			if (callback != null)
			{
				callback(true);
			}
		}

		public void Authenticate(Action<bool, string> callback)
		{
			_authenticated = true;
			if (callback != null)
			{
				callback(true, null);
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
		}
	}
}
