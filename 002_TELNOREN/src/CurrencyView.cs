/*
 * Connects one currency type to the profile's data controller and reports amounts through a
 * callback. The constructor looks up the controller, reads the current value and soft maximum, and
 * fires the callback once with firstSet true. Later pushes through UpdateView pass false. Attach
 * and detach register with the controller and do nothing when none was found.
 */
using System;

// Binds an object to a controller and provides data to the controller.
// Think of this as the Data interface and the controller as the Views.
public class CurrencyView : IProfileDataView
{
    private Action<long, long, bool> _textUpdatedCB = null;
    private ProfileDataController _controller = null;
    private string _currencyType = string.Empty;

    public CurrencyView(string type, Action<long, long, bool> OnTextUpdated)
    {
        RalveRen app = RalveRen.Instance;
        if (app != null)
        {
            Profile profile = app.GetProfile();
            if (profile != null)
            {
                _controller = profile.ProfileDataController;
            }
        }

        _currencyType = type;
        _textUpdatedCB = OnTextUpdated;

        long amount = 0;
        long max = 0;
        GetData(out amount, out max);
        // The callback runs inside the constructor, before AttachToController can be called, so
        // the target must already be ready.
        OnTextUpdated(amount, max, true);
    }

    public string GetCurrencyType()
    {
        return _currencyType;
    }

    public void AttachToController()
    {
        if (_controller != null)
        {
            _controller.AddView(this);
        }
    }

    public void DetachFromController()
    {
        if (_controller != null)
        {
            _controller.RemoveView(this);
        }
    }

    /// <summary>
    /// Without a controller both outputs stay 0, so a view built before the profile exists shows
    /// zeros.
    /// </summary>
    public void GetData(out long currencyValue, out long currencySoftMaxValue)
    {
        currencyValue = 0;
        currencySoftMaxValue = 0;

        if (_controller != null)
        {
            _controller.GetDataCurrency(_currencyType, out currencyValue, out currencySoftMaxValue);
        }
    }

    // Call this function to update the view.
    public void UpdateView(long currencyValue, long currencySoftMaxValue)
    {
        _textUpdatedCB(currencyValue, currencySoftMaxValue, false);
    }
}
