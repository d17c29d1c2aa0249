/*
 * Loads text-scroll sequences from JSON text assets and plays them behind a black fade.
 * TextScrollManager needs Setup with the app first. PlayTextScroll fades out, then LoadTextScroll
 * fetches and parses the asset into a TextScroll, which goes to the UI manager under
 * TextScrollUIController.UIKey as the screen fades back in. TextScroll and TextScrollBackground
 * only hold parsed values plus play-time settings.
 */
using System;
using UnityEngine;

public class TextScrollBackground
{
    public string backgroundImage;
    public float displayTime;

    /// <summary>
    /// Reads the "BackgroundImage" and "DisplayTime" keys; TextScroll.Setup calls this once per
    /// element of "Backgrounds".
    /// </summary>
    public static TextScrollBackground FromJson(Json.Value v)
    {
        var result = new TextScrollBackground()
        {
            backgroundImage = v["BackgroundImage"].AsString,
            displayTime = v["DisplayTime"].AsFloat
        };
        return result;
    }

}

public class TextScroll
{
    public string textScrollName;
    public string[] paragraphs;
    public TextScrollBackground[] backgrounds;
    public float textScrollVelocity;
    public float lastLineStayDuration;
    public System.Action onCompleteCallback;
    public bool isImmidiateTextScroll;

    /// <summary>
    /// Fills only the JSON-backed fields; the manager sets textScrollName, onCompleteCallback and
    /// isImmidiateTextScroll itself.
    /// </summary>
    public void Setup(Json.Value v)
    {
        paragraphs = Json.Converter.AsStringArray(v["Paragraphs"]);
        backgrounds = Json.Converter.AsObjectArray(v["Backgrounds"], TextScrollBackground.FromJson);
        textScrollVelocity = v["TextScrollVelocity"].AsFloat;
        lastLineStayDuration = v["LastLineStayDuration"].AsFloat;
    }

    public void Teardown()
    {
        paragraphs = null;
        backgrounds = null;
        textScrollVelocity = 0f;
        lastLineStayDuration = 0f;
        onCompleteCallback = null;
        isImmidiateTextScroll = false;
    }
}

public class TextScrollManager
{
    // --- Members ---
    private RalveRen _app;

    // --- Public methods ---
    public void LoadTextScroll(string textScrollName, System.Action<TextScroll> onLoadComplete)
    {
        _app.GetDataManager().LoadAssetAsync<TextAsset>(textScrollName, (handle, param) =>
            {
                // The assert reports a failed load, but execution still reaches the null check so
                // the caller receives null.
                DebugUtils.Assert(handle != null && handle.asset != null, "Unable to load text scroll asset: ", textScrollName);
                if (handle != null && handle.asset != null)
                {
                    var json = Json.Parser.Parse(handle.asset.text);
                    var textScroll = new TextScroll();
                    textScroll.textScrollName = textScrollName;
                    textScroll.Setup(json);

                    if (onLoadComplete != null)
                        onLoadComplete(textScroll);
                }

                else if (onLoadComplete != null)
                    onLoadComplete(null);
            });
    }
        
	public void PlayTextScroll(string textScrollName, System.Action onPlayComplete, bool immidiateFadeOut, bool immidiateFadeIn)
    {
        var fade = _app.GetFadeToColor();
        // Loading starts only once the fade-out finishes, so the asset is fetched while the screen
        // is black.
        fade.FadeOut(Color.black, immidiateFadeOut ? -1f : 0.3f, () =>
        {
            LoadTextScroll(textScrollName, (textScroll) =>
            {
                // A null scroll means the load failed; onPlayComplete then runs directly and no
                // fade-in happens.
                if (textScroll != null)
                {
                    textScroll.onCompleteCallback = onPlayComplete;
                    // Stores the fade-out flag, not immidiateFadeIn.
                    textScroll.isImmidiateTextScroll = immidiateFadeOut;
                    var f = _app.GetFadeToColor();
                    f.FadeIn(Color.black, immidiateFadeIn ? -1f : FadeToColorController.STANDARD_FADE_DURATION);
                    _app.GetUIManager().Show(TextScrollUIController.UIKey, textScroll);
                }
                else if (onPlayComplete != null)
                    onPlayComplete();
            });
        });
    }

    // --- Init/Teardown ---
    public void Setup(RalveRen app)
    {
        // Must run before LoadTextScroll or PlayTextScroll, which reach data, fade and UI through
        // _app.
        _app = app;
    }

    public void Teardown()
    {
        _app = null;
    }

}
