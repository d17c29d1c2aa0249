// Stand-in for the Google Play Games plug-in's sign-in prompt (the account chooser that a sign-in shows
// when the device has no signed-in player): an object named "PlayGamesSignIn" until the player answers.
using System;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesSignInPrompt : MonoBehaviour
	{
		private PlayGamesLocalUser _user;
		private Action<bool, string> _callback;

		internal static void Show(PlayGamesLocalUser user, Action<bool, string> callback)
		{
			GameObject go = new GameObject("PlayGamesSignIn");
			DontDestroyOnLoad(go);
			PlayGamesSignInPrompt prompt = go.AddComponent<PlayGamesSignInPrompt>();
			prompt._user = user;
			prompt._callback = callback;
		}

		/// <summary>The player picks their account.</summary>
		public void OnSignIn()
		{
			Close(true);
		}

		/// <summary>The player closes the prompt.</summary>
		public void OnCancel()
		{
			Close(false);
		}

		private void Close(bool signedIn)
		{
			Destroy(gameObject);
			_user.Answer(signedIn, _callback);
		}
	}
}
