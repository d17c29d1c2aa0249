/*
 * Shows the full content of the selected inbox message as a vertical table of cloned templates,
 * plus an optional call-to-action button. SetContent picks a template per display format entry,
 * keeps clones whose Setup succeeds, sizes the scroll panel for the button, and after two frames
 * lays out the table, restores the scroll position and fades the panel in. Each frame the button's
 * enabled state is refreshed and every element gets an update. Pressing the button hands the
 * message to the inbox manager, which either claims rewards and shows a popup or leads to a
 * localized error popup.
 */
using UnityEngine;

public class InboxItemDetailHub : MonoBehaviour
{
    [SerializeField, Header("Elements")] private UIScrollView scrollView;
    [SerializeField] private UITable contentContainer;
    [SerializeField, Header("Content Templates")] private InboxDetailText headerTemplate;
    [SerializeField] private InboxDetailText textTemplate;
    [SerializeField] private InboxDetailImage imageTemplate;
    [SerializeField] private InboxDetailRewards rewardsTemplate;
    [SerializeField] private InboxDetailSpacer spacerTemplate;
    [SerializeField, Header("Buttons")] private UIButton goButton;
    [SerializeField] private UILabel goButtonLabel;
    [SerializeField, Header("Anchors")] private float fullLengthBottomAnchorOffset = 4.0f;
    [SerializeField] private float withButtonBottomAnchorOffset = 88.0f;

    [Header("Settings")]
    [SerializeField] private float detailsFadeInDuration = 0.12f;

    private System.Collections.Generic.List<InboxDetailItem> _detailElements = new System.Collections.Generic.List<InboxDetailItem>();

    /// <summary>
    /// The setter resets the view and saves the clip offset as a baseline before moving by value.
    /// With unchanged softness, the getter reduces to the baseline offset minus the current offset,
    /// so the position is always measured from the last reset.
    /// </summary>
    public float ScrollPositionY
    {
        get
        {
            return scrollView.panel.clipSoftness.y - (scrollView.panel.clipOffset.y - _yScrollFudge);
        }

        private set
        {
            scrollView.ResetPosition();

            _yScrollFudge = (scrollView.panel.clipOffset.y - scrollView.panel.clipSoftness.y);
            scrollView.MoveRelative(new Vector3(0.0f, value, 0.0f));
        }
    }

    private void Awake()
    {
        // The header, text, image and rewards templates are hidden so they don't render
        // themselves. Clones are turned on one by one in SetContent.
        headerTemplate.gameObject.SetActive(false);
        textTemplate.gameObject.SetActive(false);
        imageTemplate.gameObject.SetActive(false);
        rewardsTemplate.gameObject.SetActive(false);
    }

    private float _yScrollFudge;
    private RalveRen _app;
    private InboxMessage _data;
    private System.Action _onRefreshMessages;
    public void Setup(RalveRen app, System.Action onRefreshMessages)
    {
        _app = app;
        _onRefreshMessages = onRefreshMessages;
        // Keeps the scroll view in step whenever the table re-lays out its children.
        contentContainer.onReposition = OnDetailLayoutChanged;
    }

    public void Teardown()
    {
        StopAllCoroutines();
        contentContainer.onReposition = null;
        TeardownContent();
        _app = null;
        _onRefreshMessages = null;
        _data = null;
    }

    private void OnDetailLayoutChanged()
    {
        scrollView.UpdatePosition();
    }

    /// <summary>
    /// Passing the message already shown does nothing. yPosition is applied only after the deferred
    /// layout below.
    /// </summary>
    public void SetContent(InboxMessage data, float yPosition)
    {
        if (ReferenceEquals(data, _data))
        {
            return;
        }

        TeardownContent();

        _data = data;

        bool messageContainsCallToAction = _app.GetInboxManager().MessageHasCallToAction(_data);
        // The panel starts transparent and is faded in once layout and scroll position are
        // settled.
        scrollView.panel.alpha = 0.0f;
        goButton.gameObject.SetActive(messageContainsCallToAction);
        goButtonLabel.text = _data.GetButtonLabel(_app);

        System.Collections.Generic.List<InboxDisplayFormatManager.Format> formats = _app.GetInboxDisplayFormatManager().GetFormatsOrDefault(data.DisplayFormat);
        Transform containerTransform = contentContainer.transform;
        for (int i = 0; i < formats.Count; ++i)
        {
            InboxDisplayFormatManager.Format format = formats[i];

            InboxDetailItem template = null;
            switch (format.Template)
            {
                case "headerTemplate":
                    template = headerTemplate;
                    break;
                case "textTemplate":
                    template = textTemplate;
                    break;
                case "rewardsTemplate":
                    template = rewardsTemplate;
                    break;
                case "imageTemplate":
                    template = imageTemplate;
                    break;
                case "spacerTemplate":
                    template = spacerTemplate;
                    break;
                default:
                    // An unknown template name only skips that entry and logs it. The other
                    // entries still render.
                    LoggingManager.LogWarning("Ignoring item " + i + " in message " + data.ID + ", missing template " + format.Template + ".");
                    continue;
            }

            InboxDetailItem element = Object.Instantiate(template);
            element.gameObject.SetActive(true);
            // An element that rejects its format or data is hidden and destroyed rather than
            // added, so _detailElements holds only accepted elements.
            if (element.Setup(_app, format, data))
            {
                element.transform.SetParent(containerTransform, false);
                // Prefixes the format index padded to five digits, e.g. entry 3 becomes
                // "00003-<template name>-<field>", so names sort in format order.
                element.gameObject.name = i.ToString("00000") + "-" + template.gameObject.name + "-" + format.Field;
                _detailElements.Add(element);
            }
            else
            {
                element.gameObject.SetActive(false);
                Object.Destroy(element.gameObject);
            }
        }

        // Leaves room at the bottom for the go button only when the message has a call to action.
        scrollView.panel.bottomAnchor.Set(0.0f, messageContainsCallToAction
            ? withButtonBottomAnchorOffset
            : fullLengthBottomAnchorOffset);
        scrollView.panel.UpdateAnchors();
        // Layout, scroll restore and fade wait two frames through the app helper, and the check
        // below skips them if the view was destroyed in the meantime.
        StartCoroutine(
            _app.DoAfterFrames(
                2, delegate
                {
                    contentContainer.Reposition();
                    EventDelegate.Callback callback = null;
                    // This check is needed because this callback can happen after the panel's been changed and some references are now null. Ugly solution but it works.
                    if (this != null && scrollView != null && scrollView.panel != null)
                    {
                        ScrollPositionY = yPosition;
                        EventDelegate.Add(TweenAlpha.Begin(scrollView.gameObject, detailsFadeInDuration).onFinished, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback();
                        }
                    }
                }));

        UpdateDetailPanel();
    }

    private void TeardownContent()
    {
        // Clears _data, so SetContent for the previously shown message does not return early after
        // a teardown.
        _data = null;
        for (int i = 0; i < _detailElements.Count; ++i)
        {
            _detailElements[i].Teardown();
            Destroy(_detailElements[i].gameObject);
        }

        _detailElements.Clear();
    }

    private void Update()
    {
        UpdateDetailPanel();
    }

    private void UpdateDetailPanel()
    {
        // The button is pressable only for a message that exists, hasn't expired and hasn't been
        // claimed, re-checked every frame so expiry disables it live.
        goButton.isEnabled = _data != null && !_data.HasExpired(ServerTime.Now) && !_data.WasClaimed;

        for (int i = 0; i < _detailElements.Count; ++i)
        {
            _detailElements[i].OnUpdate(_app);
        }
    }

    public void OnClickedGoButton()
    {
        // Ignores presses while another inbox transaction is running or the reward is already
        // claimed.
        if (_app != null && _data != null && !_app.GetInboxManager().TransactionInProgress && !_data.WasClaimed)
        {
            // Copies are captured so the callback still has the message and app even if Teardown
            // clears the fields before the reply.
            InboxMessage tmpMessage = _data;
            RalveRen tmpApp = _app;
            _app.GetInboxManager().HandleMessageCallToAction(
                _data,
                (success, code) =>
                {
                    if (success)
                    {
                        // The popup and refresh happen only if the message now reports itself as
                        // claimed. A success without a claim does nothing here.
                        if (tmpMessage != null && tmpMessage.WasClaimed)
                        {
                            if (tmpApp != null)
                            {
                                tmpApp.GetTrackingManager().TrackPvpReward(tmpMessage);
                            }

                            RewardsPopupHub.ShowFromRewards(
                                tmpMessage.Rewards,
                                RewardsV2UIController.RewardsFlowType.Mission,
                                "tf_leaderboard_rewards_claim_title",
                                "tf_leaderboard_rewards_claim_header",
                                null,
                                null,
                                null);
                            if (_onRefreshMessages != null)
                            {
                                _onRefreshMessages();
                            }
                        }
                    }
                    else
                    {
                        if (tmpApp != null)
                        {
                            LocalizationManager lm = tmpApp.GetLocalizationManager();
                            string claimError = lm.T("tf_inbox_claim_failed_caption");
                            // The error text key is built from the returned code, e.g. code 3
                            // looks up "tf_inbox_claim_error_3".
                            string error = lm.T("tf_inbox_claim_error_" + code);
                            string button = lm.T("tf_inbox_claim_error_button");

                            Helpers.QueueImportantPopup(claimError, error, button, null);
                        }
                    }
                });
        }
    }
}
