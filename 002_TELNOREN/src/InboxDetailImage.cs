/*
 * Inbox detail row that loads a named texture and sizes it once loaded. Width is capped at
 * maxImageWidth, and height comes from either the texture's own proportions or an aspect arg.
 */
using UnityEngine;

public class InboxDetailImage : InboxDetailItem
{
    [SerializeField]
    private SmartUITexture image = null;
    [SerializeField]
    private int maxImageWidth = 480;

    private float _requestedAspect = 0f;

    public override bool Setup(RalveRen app, InboxDisplayFormatManager.Format format, InboxMessage data)
    {
        _requestedAspect = Json.Converter.AsFloat(format.Args["aspect"], 0f);

        string texture = data.GetTextField(app, format.Field);
        if (!string.IsNullOrEmpty(texture))
        {   
            // The load handler is set before the texture name, so it is already in place when
            // loading starts. Setup returns false and loads nothing when the field is empty.
            image.onTextureLoaded = OnImageLoaded;
            image.SetTextureName(texture);
            return true;
        }
        return false;
    }

    public override void Teardown()
    {
        image.SetTextureName(null);
        image.onTextureLoaded = null;
    }

    private void OnImageLoaded(UIWidget _widget)
    {
        Texture tex = image.mainTexture;
        if (tex != null)
        {
            // Aspect means height over width. Example: a 960x540 texture gives width 480 and
            // height 270; with aspect 1 it gives 480x480.
            if (_requestedAspect <= 0f)
            {
                // no aspect requested - keep original and unstretched height of _width
                image.width = Mathf.Min(maxImageWidth, tex.width);
                float aspect = (float)tex.height / (float)tex.width;
                image.height = Mathf.RoundToInt(image.width * aspect);
            }
            else
            {
                // keep _requestedAspect
                image.width = Mathf.Min(maxImageWidth, tex.width);
                image.height = Mathf.RoundToInt(image.width * _requestedAspect);
            }
        }
    }
}
