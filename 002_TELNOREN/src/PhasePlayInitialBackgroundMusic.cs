/// <summary>
/// A boot phase to start the background music played while loading.
/// </summary>
public class PhasePlayInitialBackgroundMusic : Phase
{
    public PhasePlayInitialBackgroundMusic()
        : base()
    {
    }

    public override void Setup(BaseApp hostApp)
    {
        RalveRen app = hostApp as RalveRen;
        // The loading track is looked up in the MusicManager by this fixed name.
        string initialBackgroundLoadTrack = "backgroundMusicAssetLoading";
        MusicManager musicManager = app.GetMusicManager();
        // If no track has that name, nothing plays and the phase still finishes.
        if (musicManager.HasMusicTrack(initialBackgroundLoadTrack))
        {
            MusicManager.MusicTrack musicTrack = musicManager.GetMusicTrack(initialBackgroundLoadTrack);
            musicManager.PlayMusic(musicTrack, true, 3, true);
        }
    }

    public override void Teardown(BaseApp hostApp)
    {
    }

    public override Phase.PhaseResponse Update(BaseApp hostApp)
    {
        // Finished on the first call: the phase only starts the music and does not wait for it.
        return Phase.PhaseResponse.Finished;
    }
}
