/*
 * Fills one drawer card for a campaign with text, an async background image, a status and a
 * countdown. UpdateEventState picks the phase and sets endTime, Update re-checks the phase once
 * server time passes endTime, and UpdateTimerText draws the remaining time every frame. The action
 * button sends a drawer URL that DrawerUIController handles.
 */
using UnityEngine;

public class DrawerEventFragment : MonoBehaviour
{
    public UILabel     titleLabel;
    public UILabel     statusLabel;
    public UILabel     timerLabel;
    public UILabel     descriptionLabel;
    public UITexture   bgTexture;
    /// <summary>
    /// Held asset handle for the background; it is released when replaced or on Teardown.
    /// </summary>
    private AssetHandle<Texture2D> _textureHandle;
    public UIButton    actionButton;
    public UILabel     actionLabel;

    private string _uri;
    /// <summary>
    /// Server time of the next phase change: the close time while open, the open time while closed.
    /// </summary>
    public long endTime;

    private CampaignPrototype _proto;
    /// <summary>
    /// False once the event is over, which freezes the timer text.
    /// </summary>
    private bool _timeUpdate;


    public void Setup(CampaignPrototype proto)
    {
        _proto = proto;

        LocalizationManager localization = RalveRen.Instance.GetLocalizationManager();

        titleLabel.text = localization.T(proto._Description);
        descriptionLabel.text = localization.T(proto._Name);

        AssetManager assetManager = RalveRen.Instance.GetAssetManager();
        if (assetManager.IsSetup)
        {
            // The callback can arrive after the card is destroyed; Unity's overloaded null check
            // catches that. Any earlier handle is released before the new one is kept.
            assetManager.LoadAssetAsync<Texture2D>(proto._Image, delegate(AssetHandle<Texture2D> handle, object param)
            {
                if (this == null)
                {
                    return;
                }

                if (_textureHandle != null)
                {
                    _textureHandle.Release();
                }

                _textureHandle = handle;

                bgTexture.mainTexture = _textureHandle.asset as Texture2D;
            });
        }

        UpdateEventState();
        UpdateTimerText();
        // The URL carries the campaign id and the first map's NormalMapID, so the proto must have
        // at least one map.
        _uri = "galtero://drawer?campaignId=" + proto.ProtoID + "&" + "mapId=" + proto.Maps[0].NormalMapID;
    }

    public void Update()
    {
        if (ServerTime.Now > endTime)
            UpdateEventState();

        UpdateTimerText();
    }

    /// <summary>
    /// Open campaigns show "running now", an active button and the time until close. Closed ones
    /// show either "coming soon" with the time until open, when still available today at that open
    /// time, or "event over" with a fixed red gradient and no countdown. A campaign that is neither
    /// open nor closed leaves the card unchanged.
    /// </summary>
    public void UpdateEventState()
    {
        LocalizationManager localization = RalveRen.Instance.GetLocalizationManager();
        long currentTime = ServerTime.Now;
        if (CampaignPrototype.IsCampaignOpen(_proto, currentTime)) // running now
        {
            statusLabel.text = localization.T("tf_running_now");
            actionButton.gameObject.SetActive(true);
            actionLabel.text = localization.T("tf_go_now");
            timerLabel.applyGradient = false;
            endTime = CampaignPrototype.GetTimeUntilCampaignCloses(_proto, currentTime) + currentTime;
            _timeUpdate = true;
        }
        else if (CampaignPrototype.IsCampaignClosed(_proto, currentTime))
        {
            endTime = CampaignPrototype.GetTimeUntilCampaignOpens(_proto, currentTime) + currentTime;
            if (CampaignPrototype.IsCampaignAvailableToday(_proto, endTime)) // coming soon
            {
                statusLabel.text = localization.T("tf_Coming_Soon");
                actionButton.gameObject.SetActive(false);
                timerLabel.applyGradient = false;
                _timeUpdate = true;
            }
            else // event over
            {
                statusLabel.text = localization.T("tf_event_over");
                actionButton.gameObject.SetActive(false);
                timerLabel.applyGradient = true;
                timerLabel.gradientTop = new IntRGBColor(255, 111, 96, 255).Color;
                timerLabel.gradientBottom = new IntRGBColor(186, 43, 45, 255).Color;
                _timeUpdate = false;
            }
        }
    }

    /// <summary>
    /// Redraws the countdown as H:M:S. Under one hour the integer division gives 0 and the text
    /// turns red; e.g. 3599 s gives 0 and red, while 3600 s gives 1 and the style color.
    /// </summary>
    public void UpdateTimerText()
    {
        if(_timeUpdate)
        {
            long timeLeft = endTime - ServerTime.Now;
            timerLabel.text = TimeHelpers.GetHMSString(timeLeft);

            if (timeLeft / DateTimeSpanUtils.SecondsInHour == 0)
            {
                timerLabel.applyGradient = true;
                timerLabel.gradientTop = new IntRGBColor(255, 111, 96, 255).Color;
                timerLabel.gradientBottom = new IntRGBColor(186, 43, 45, 255).Color;
            }
            else
            {
                timerLabel.applyGradient = false;
                timerLabel.color = UIStyleguide.SpecialTextColor.Color;
            }
        }
    }

    /// <summary>
    /// Releases the background asset and detaches the card; DrawerElement.Teardown destroys the
    /// object afterwards.
    /// </summary>
    public void Teardown()
    {
        if (_textureHandle != null)
        {
            _textureHandle.Release();
            _textureHandle = null;
        }

        this.gameObject.transform.parent = null;            
    }

    public void OnCallToAction()
    {
        RalveRen.Instance.GetURLHandler().HandleURL(_uri);
    }
}
