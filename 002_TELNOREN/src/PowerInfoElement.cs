/*
 * Holds the widgets of one ability entry. On destroy it releases the icon asset handle if one is
 * held, then drops the reference.
 */
using UnityEngine;

public class PowerInfoElement : MonoBehaviour
{
	public UISprite abilityBG;
	public UITexture abilityIcon;
	public UILabel abilityName;
	public UILabel abilityInfo1;
	public UILabel abilityInfo2;
	public UILabel abilityUpgradeLevel;
    
    private AssetHandle<Texture2D> _powerIconHandle;
    
	private void OnDestroy()
	{
        if (_powerIconHandle != null)
        {
            _powerIconHandle.Release();
            _powerIconHandle = null;
        }
	}
}
