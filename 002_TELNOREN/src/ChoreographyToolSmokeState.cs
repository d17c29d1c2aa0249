/// <summary>
/// Profiles character moves in the choreography tool scene. LoadScene and LoadCharacter configure
/// the ChoreographyToolManager, and ProfileMove is then called repeatedly: the first call starts
/// playback and an OverdrawCalculator, and later calls return InProgress until the manager reports
/// that no choreography is active. Meanwhile OnOverdrawChanged tracks peak overdraw and the peak
/// number of particle systems above a starting baseline. Once playback has ended, it adds one
/// profiler entry and tears the calculator down.
/// </summary>
public class ChoreographyToolSmokeState : ISmokeToolState, OverdrawCalculator.OverdrawObserver {
    private string _characterProtoID = string.Empty;
    private int _startingParticleSystems = 0;
    private string _choreoName = string.Empty;
    /// <summary>
    /// A value of -1 means no sample has arrived yet, so any real overdraw reading replaces it.
    /// </summary>
    private float _maxOverdraw = -1;
    private int _maxParticleSystems = -1;
    private string _currentSceneID;
    private bool _profiling = false;

    public ChoreographyToolSmokeState(SmokeTool smokeTool) : base(smokeTool) {
        // The starting scene comes from player prefs, with a fixed default, so LoadScene can skip
        // a reload when the requested scene already matches.
        _currentSceneID = UnityEngine.PlayerPrefs.GetString("choreoTool_attacker_scene", "Themyscira_Chair_Of_Wisdom");
    }

    public override TransitionStatus LoadScene(string newSceneID, string encounterName) {
        ChoreographyToolManager choreoManager = UnityEngine.Object.FindObjectOfType<ChoreographyToolManager>();
        if(choreoManager == null) {
            return TransitionStatus.Failed;
        }
        // Both the reload and the new EncounterName apply only when the scene ID changes, so a
        // different encounter in the same scene is not loaded.
        if(!_currentSceneID.Equals(newSceneID)) {
            choreoManager.EncounterName = encounterName;
            _currentSceneID = newSceneID;
            choreoManager.SceneID = newSceneID;
            choreoManager.Reload();            
        }
        return TransitionStatus.Complete;
    }

    public override TransitionStatus LoadCharacter(string characterProtoID, bool legendary) {
        _characterProtoID = characterProtoID;
        _maxOverdraw = -1;
        _maxParticleSystems = -1;

        ChoreographyToolManager choreoManager = UnityEngine.Object.FindObjectOfType<ChoreographyToolManager>();
        if(choreoManager == null) {
            return TransitionStatus.Failed;
        }
        // Slot 0 on both sides gets the character and the other three slots are cleared, while all
        // four slots take the same legendary flag.
        for(int i = 0; i < 4; ++i) {
            choreoManager.SetAttackerID(i, i == 0 ? characterProtoID : string.Empty);
            choreoManager.AttackerIsLegendary[i] = legendary;
            choreoManager.SetDefenderID(i, i == 0 ? characterProtoID : string.Empty);
            choreoManager.DefenderIsLegendary[i] = legendary;
        }
        choreoManager.ReloadCharacters();
        return TransitionStatus.Complete;
    }

    public override TransitionStatus ProfileMove(int moveIndex) {
        UnityEngine.PlayerPrefs.SetInt("ChoreographyEditorEnabled", 1);

        // Hide battle hud
        BattleControlsHub[] battleControls = UnityEngine.Object.FindObjectsOfType<BattleControlsHub>();
        for(int i = 0; i < battleControls.Length; ++i) {
            battleControls[i].gameObject.SetActive(false);
        }

        // Hide AffinityWheel 
        AffinityWheelCombatHud[] wheelHUDs = UnityEngine.Object.FindObjectsOfType<AffinityWheelCombatHud>();
        for(int i = 0; i < wheelHUDs.Length; ++i) {
            wheelHUDs[i].gameObject.SetActive(false);
        }        

        ChoreographyToolManager choreoManager = UnityEngine.Object.FindObjectOfType<ChoreographyToolManager>();
        if(choreoManager == null) {
            return TransitionStatus.Failed;
        }

        // Second and later calls only poll for the end of playback, and moveIndex is not used
        // then.
        if(_profiling) {
            if(!choreoManager.ChoreographyIsActive) {
                _profiling = false;

                return TransitionStatus.Complete;
            } else {
                return TransitionStatus.InProgress;
            }
        } else {
            ChoreographyTimeline[] choreos = ActiveChoreographiesFor(_characterProtoID);
            // When there is no choreography for the index, nothing plays and the overdraw tool is
            // not set up, yet _profiling is still set, so the next call completes as soon as no
            // choreography is active.
            if(choreos != null && moveIndex < choreos.Length) {
                SetupOverdrawTool();
                _choreoName = choreos[moveIndex].name;
                choreoManager.PlayChoreography(choreos[moveIndex]);
            }

            _profiling = true;
        }
        
        return TransitionStatus.InProgress;
    }

    public void OnOverdrawChanged(float overdraw) {
        ChoreographyToolManager choreoManager = UnityEngine.Object.FindObjectOfType<ChoreographyToolManager>();
        if(overdraw > _maxOverdraw) {
            _maxOverdraw = overdraw;
        }
        // The count is relative to the baseline taken in SetupOverdrawTool: 40 systems at setup
        // and 52 now gives 12.
        int particleSystems = UnityEngine.Object.FindObjectsOfType<UnityEngine.ParticleSystem>().Length - _startingParticleSystems;
        if(particleSystems > _maxParticleSystems) {
            _maxParticleSystems = particleSystems;
        }
        // The entry is recorded on the first report after playback ends; removing the tool then
        // detaches this observer, so each setup adds at most one entry.
        if(!choreoManager.ChoreographyIsActive) {
            SmokeToolProfiling.ChoreographySmokeProfilerData choreoDataPoint = new SmokeToolProfiling.ChoreographySmokeProfilerData(_choreoName, _maxOverdraw, _maxParticleSystems);
            _smokeTool.AddProfilerData(choreoDataPoint);

            RemoveOverdrawTool();
        }
    }

    private void SetupOverdrawTool() {
        // An existing calculator is reused without adding this observer again, and only the
        // counters and the particle baseline are reset.
        if(UnityEngine.Object.FindObjectOfType<OverdrawCalculator>() == null) {
            OverdrawTool.AttachToCameras(UnityEngine.Camera.allCameras);
            UnityEngine.GameObject obj = new UnityEngine.GameObject("Overdraw Calculator");
            OverdrawCalculator overdrawCalculator = obj.AddComponent<OverdrawCalculator>();
            overdrawCalculator.Compute = OverdrawCalculator.ComputeFrequency.FrameBased;
            overdrawCalculator.AddObserver(this);
        }
        _maxOverdraw = -1;
        _maxParticleSystems = 0;
        _startingParticleSystems = UnityEngine.Object.FindObjectsOfType<UnityEngine.ParticleSystem>().Length;
    }

    private void RemoveOverdrawTool() {
        OverdrawTool.RemoveFromCameras(UnityEngine.Camera.allCameras);
        OverdrawCalculator overdrawCalculator = UnityEngine.Object.FindObjectOfType<OverdrawCalculator>();
        // This assumes a calculator exists; in this class it is called only from
        // OnOverdrawChanged, which the calculator drives.
        overdrawCalculator.RemoveObserver(this);
        UnityEngine.Object.DestroyObject(overdrawCalculator.gameObject);
    }

    private ChoreographyTimeline[] ActiveChoreographiesFor(string protoID) {
        ChoreographyTimeline[] choreographies = null;

        return choreographies;
    }
}
