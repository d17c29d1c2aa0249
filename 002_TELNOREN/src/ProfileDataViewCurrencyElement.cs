/*
 * Shows one currency amount in a container widget. Start binds a CurrencyView for the configured
 * type and attaches it, and OnDestroy detaches it. Stamina and energy route to the handler that
 * also passes the maximum; other types go to the amount-only handler. Both handlers re-lay out the
 * optional table.
 */
using UnityEngine;

public class ProfileDataViewCurrencyElement : UIElement
{
    public CurrencyContainerController _uiTarget;
    public UITable TableToUpdate;
    public string _type;
    private IProfileDataView _dataView = null;
	
	private void Start()
    {
		if (_type == Currency.Stamina
		    || _type == Currency.Energy)
		{
            _dataView = new CurrencyView(_type, OnTextUpdatedWithMaximum);
		}
		else
		{
			_dataView = new CurrencyView(_type, OnTextUpdated);
		}

        if (_dataView != null)
        {
            _dataView.AttachToController();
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
    public void OnTextUpdated(long value, long maximum, bool firstSet)
    {
        // firstSet is true only for the initial call made from the CurrencyView constructor, so
        // the container can treat it apart from later updates.
        _uiTarget.SetAmount(value, firstSet);

        if (TableToUpdate != null)
        {
            TableToUpdate.Reposition();
        }
    }
	
    // Callback when the data has been updated by the controller.
    public void OnTextUpdatedWithMaximum(long value, long maximum, bool firstSet)
    {
        _uiTarget.SetAmountWithMax(value, maximum, firstSet);
        
        if (TableToUpdate != null)
        {
            TableToUpdate.Reposition();
        }
    }
}
