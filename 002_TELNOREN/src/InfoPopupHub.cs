/*
 * Tabbed info screen. Both the tab buttons and the center-on-child scroller select a page, and
 * ShowTab keeps the centered image and the active tab sprite in step. Entering always starts at
 * tab 0.
 */
using UnityEngine;

public class InfoPopupHub : UIElement
{
	public UILabel infoDescription;
	public UIButton[] tabButtons;
	public string activeTabImageName;
	public string inactiveTabImageName;
	public UISprite[] centerImages;
	public UICenterOnChild centerOnChildScript;

	int _currentTabIndex = 0;

	protected override void OnEnter(int direction, object param)
	{
		centerOnChildScript.onCenter = snapToTab;
		SetupTabButtons ();
		_currentTabIndex = 0;
		ShowTab (_currentTabIndex);
	}

	protected override void OnExit(int direction)
	{
	}
	
	/// <summary>
	/// Child names must parse as integers to act as tab indices. Other names are ignored, and the
	/// current tab is not shown again.
	/// </summary>
	public void snapToTab(GameObject centeredObject)
	{
		int value = -1;
		if(int.TryParse(centeredObject.name, out value))
			if (value != _currentTabIndex)
				ShowTab (int.Parse (centeredObject.name));
	}

	public override void OnBack()
	{
		RalveRen.Instance.GetUIManager().GoBackBy(1);
	}

	private void SetupTabButtons()
	{
		for (int i = 0; i < tabButtons.Length; ++i)
		{
			if (tabButtons[i] != null)
			{
				tabButtons[i].onClick.Clear();

				//Needed because of how i++ works
				int index = i;
				// Each delegate gets its own copy of the index. With three buttons, clicks report
				// 0, 1 and 2 rather than the loop's final value of 3.
				tabButtons[i].onClick.Add(new EventDelegate(() => OnTabClicked(index)));
			}
			else
			{
				LoggingManager.LogError ("PvInfoHub: (SetupTabButtons) Empty button");
			}
		}
	}

	private void OnTabClicked(int index)
	{
		if (_currentTabIndex != index && index >= 0 && index < tabButtons.Length)
		{
			ShowTab(index);
		}
	}

	private void ShowTab(int index)
	{
		// Clamps the index into the centerImages range. For example, with 3 images an index of 5
		// becomes 2 and -1 becomes 0.
		if (index >= centerImages.Length)
			index = centerImages.Length - 1;
		else if (index < 0)
			index = 0;
		
		_currentTabIndex = index;
		centerOnChildScript.CenterOn (centerImages [index].transform);

		for (int i = 0; i < tabButtons.Length; i++)
		{
			if (i == index)
			{
				tabButtons[i].SetSpriteName(activeTabImageName);
			}
			else
			{
				tabButtons[i].SetSpriteName(inactiveTabImageName);
			}
		}
	}
}
