/*
 * Loads the localized strings in two chained asynchronous steps. Setup requests the
 * text-to-language mapping file. Its callback picks the locale and requests that locale's text
 * file, and the second callback records the outcome in _resp. Update only reports _resp, so the
 * phase stays Normal until the text load reports back and then becomes Finished or Abort.
 */
using UnityEngine;

/// <summary>
/// A boot phase to load the localized text for the current language setting.
/// </summary>
public class PhaseLocalizedTextLoad : Phase
{
    private RalveRen _app = null;
    private GlobalConfigManager _configs = null;
    private Phase.PhaseResponse _resp = Phase.PhaseResponse.Normal;

    public delegate void LocalizedTextToLanguageMappingLoadedCallback();
    public delegate void LocalizationDBLoadedCallback();

    public PhaseLocalizedTextLoad()
        : base()
    {
    }

    public override void Setup(BaseApp hostApp)
    {
        hostApp.GetEventManager().QueueEvent(new ObjectEvent(RalveRen.phaseStatusUpdateName, "Loading strings..."));

        _app = (RalveRen)hostApp;
        _configs = _app.GetGlobalConfig();
        _resp = PhaseResponse.Normal;

        _app.GetLocalizationManager().LoadMappingFile(
            _app.GetAssetManifest(),
            Files.localizedTextToLanguageMapping,
            _configs.useLocalData,
            LocalizedTextMappingLoaded
        );
    }

    public override void Teardown(BaseApp hostApp)
    {
        _app.GetLocalizationManager().Teardown();

        _configs = null;
        _app = null;
    }

    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        return _resp;
    }

    //--------------------------------------------------------------
    private void LocalizedTextMappingLoaded()
    {
        // The locale comes from the saved options, falling back to the name of the device's system
        // language when none is stored.
        string locale = RalveRen.Instance.GetOptionsManager().GetString(OptionsManager.LocaleKey, Application.systemLanguage.ToString());

        _app.GetLocalizationManager().LoadLocalizedText(
            _app.GetAssetManifest(),
            _app.GetLocalizationManager().GetLocalizedTextFilename(locale),
            _configs.useLocalData,
            LocalizedTextLoaded
        );
        // SetCulture runs as soon as the text load has been requested, not from
        // LocalizedTextLoaded.
        LocalizationManager.SetCulture(locale);
    }

    //--------------------------------------------------------------
    private void LocalizedTextLoaded(string err)
    {
        // A null or empty error string counts as success; any other text aborts the phase.
        if (string.IsNullOrEmpty(err))
        {
            _resp = PhaseResponse.Finished;
        }
        else
        {
            _resp = PhaseResponse.Abort;
        }
    }
}
