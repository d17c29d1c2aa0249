using System;
using UnityEngine;

/// <summary>
/// The small pop-over next to a player's name in lists (alliance, chat, PvP): it names the player
/// and offers to inspect them. Setup shows it for one player; its buttons call back and hide it.
/// </summary>
public class InspectTooltipHub : MonoBehaviour
{
	#region Fields

	public UILabel nameLabel;

	private string _userId;
	private string _source;
	private Action _onInspect;
	private Action _onSecond;
	private Action _onThird;

	#endregion

	/// <summary>The player the pop-over is showing, or null while hidden.</summary>
	public string UserId { get { return _userId; } }

	/// <summary>Where the pop-over was opened from ("chat_hub_inspect", ...).</summary>
	public string Source { get { return _source; } }

	/// <summary>Shows the pop-over for a player; onInspect runs when the inspect button is tapped.</summary>
	public void Setup(string playerName, string userId, string source, Action onInspect, Action onSecond = null, Action onThird = null)
	{
		_userId = userId;
		_source = source;
		_onInspect = onInspect;
		_onSecond = onSecond;
		_onThird = onThird;

		if (nameLabel != null)
		{
			nameLabel.text = playerName;
		}
		gameObject.SetActive(true);
	}

	public void OnInspectClicked()
	{
		Run(_onInspect);
	}

	public void OnSecondClicked()
	{
		Run(_onSecond);
	}

	public void OnThirdClicked()
	{
		Run(_onThird);
	}

	public void OnCloseClicked()
	{
		Hide();
	}

	private void Run(Action action)
	{
		Hide();
		if (action != null)
		{
			action();
		}
	}

	private void Hide()
	{
		_userId = null;
		_onInspect = null;
		_onSecond = null;
		_onThird = null;
		gameObject.SetActive(false);
	}
}
