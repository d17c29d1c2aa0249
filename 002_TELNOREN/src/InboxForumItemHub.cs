/*
 * One forum link row. Setup localizes the title and byline, sets the sprite, and enables the
 * button only when a target URI exists; the go button hands that URI to the app's URL handler.
 * Teardown clears the app and URI, so a click after it does nothing.
 */
using UnityEngine;

public class InboxForumItemHub : MonoBehaviour
{
    [SerializeField]
    private UIButton button = null;
    [SerializeField]
    private UILabel title = null;
    [SerializeField]
    private UILabel byline = null;
    [SerializeField]
    private UISprite image = null;

    private RalveRen _app = null;
    private string _targetUri = null;

    public void Setup(RalveRen app, InboxForumItem data)
    {
        LocalizationManager localizationManager = app.GetLocalizationManager();

        _app = app;
        _targetUri = data.TargetUri;

        title.text = localizationManager.T(data.Title);
        byline.text = localizationManager.T(data.Byline);
        button.isEnabled = !string.IsNullOrEmpty(_targetUri);
        image.spriteName = data.Image;
    }

    public void Teardown()
    {
        _app = null;
        _targetUri = null;
    }

    public void OnClickedGoButton()
    {
        if (_app != null && !string.IsNullOrEmpty(_targetUri))
        {
            _app.GetURLHandler().HandleURL(_targetUri);
        }
    }
}
