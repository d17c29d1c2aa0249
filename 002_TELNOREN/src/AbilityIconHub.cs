/*
 * Shows an ability icon by giving a SmartUITexture its texture name and an optional load callback.
 */
using UnityEngine;


public class AbilityIconHub : UIElement
{
	[SerializeField] private SmartUITexture Icon;
	[SerializeField] private UISprite BackGroundSprite;

    [SerializeField] private LongTouchTooltipInitiator tooltip;

	public UISprite GetBackground()
	{
		return BackGroundSprite;
	}

    void Start()
    {
    }

	public void SetData(string iconSpriteName, System.Action<UIWidget> onTextureLoadCB = null)
	{
        // With no Icon assigned, both the name and the callback are ignored.
        if (null != Icon)
        {
            Icon.onTextureLoaded = onTextureLoadCB;
            Icon.textureName = iconSpriteName;
        }
	}
}
