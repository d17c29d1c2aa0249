/*
 * Shows energy or stamina as value and maximum text in a label. Setup binds a CurrencyView for the
 * chosen type and attaches it, and it can be called again to rebind. Start binds the inspector
 * type without changing the icon.
 */
using UnityEngine;

public class ProfileDataViewElement : UIElement
{
    //Defines for how to filter data types
    public enum ProfileDataType
    {
        CurrencyEnergy,
        CurrencyStamina
    }

    public UILabel _profileData = null;
	public UISprite _icon;
    public ProfileDataType _type = ProfileDataType.CurrencyEnergy;
    private IProfileDataView _dataView = null;

    void Start()
    {
        Setup(_type);
    }

    public void Setup(ProfileDataType type, string iconSprite = null)
    {
        //Cleanup the current bindings if we are setting up twice
        if (_dataView != null)
        {
            // Reuses OnDestroy to detach the previous view before a new one replaces it, so the
            // controller stops pushing to the old binding.
            OnDestroy();
        }
        
        //Setup the new data type
        _type = type;
        if (_type == ProfileDataType.CurrencyEnergy)
        {
            _dataView = new CurrencyView(Currency.Energy, OnTextUpdated);
        }
        else if (_type == ProfileDataType.CurrencyStamina)
        {
            _dataView = new CurrencyView(Currency.Stamina, OnTextUpdated);
        }

        if (_dataView != null)
        {
            _dataView.AttachToController();
        }

		// The icon is only replaced when a sprite name is given.
		if (_icon != null && !string.IsNullOrEmpty(iconSprite))
        {
			_icon.spriteName = iconSprite;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (_dataView != null)
        {
            _dataView.DetachFromController();
        }
    }

    // Callback when the data has been updated by the controller.
    public void OnTextUpdated(long currencyValue, long currencySoftMaxValue, bool firstSet)
    {
        // Both numbers use the same format and the current culture, joined by a slash.
        string localizedValues = currencyValue.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture) + "/" + currencySoftMaxValue.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        _profileData.text = localizedValues;
    }
}
