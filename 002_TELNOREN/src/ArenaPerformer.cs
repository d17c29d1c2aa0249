/*
 * Drives the arena's staged sequences during a battle by listening on the battle model's event
 * manager. On each encounter start or arena finish it builds a queue of steps: cutscenes, spawns,
 * camera moves, fades and wave-counter events. It plays that queue as one coroutine on the model's
 * coroutine runner. Setup must run before events arrive; Teardown detaches the listeners and stops
 * the current sequence. Each new sequence resets the previous one, and a run counter lets an older
 * coroutine see that it has been superseded and exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ArenaPerformer : MonoBehaviour, IEventListener
{
	/// <summary>
	/// Supplies the event manager, prototypes, profile, layout and coroutine runner to every step;
	/// null after Teardown.
	/// </summary>
	private BattleModel _battleModel;
	private FadeToColorController _fader;
    private BattleManager _battleManager;
    
    /// <summary>
    /// One reusable cinematic whose queue is reset and refilled for each sequence.
    /// </summary>
    private ArenaCinematic _cinematic;
    /// <summary>
    /// Setup sets this; the cancel event clears it, after which encounter and arena events are
    /// ignored.
    /// </summary>
    private bool _active;
	
	public ArenaPerformer() {
		
	}
    
    public BattleModel BattleModel { get { return _battleModel; } }
    public FadeToColorController Fader { get { return _fader; } }
	
	/// <summary>
	/// Subscribes to four events; Teardown detaches the same four, so a subscription added here
	/// needs a matching detach there.
	/// </summary>
	public void Setup(BattleModel battleModel, FadeToColorController fader, BattleManager battleManager)
	{
        _battleModel = battleModel;
        _fader = fader;
        _battleManager = battleManager;
        
        _cinematic = new ArenaCinematic();
        _active = true;
        
        _battleModel.EventManager.AddListener(this, BattleManager.CombatBeginEncounterEvent);
        _battleModel.EventManager.AddListener(this, BattleManager.CombatCancelEventName);
        
        _battleModel.EventManager.AddListener(this, ArenaManager.SimArenaBeginEvent);
        _battleModel.EventManager.AddListener(this, ArenaManager.SimArenaFinishEvent);
	}
	
	/// <summary>
	/// Stop makes a running sequence exit at its next check before the references are dropped.
	/// </summary>
	public void Teardown() 
	{
        _battleModel.EventManager.DetachListener(this, BattleManager.CombatBeginEncounterEvent);
        _battleModel.EventManager.DetachListener(this, BattleManager.CombatCancelEventName);
        
        _battleModel.EventManager.DetachListener(this, ArenaManager.SimArenaBeginEvent);
        _battleModel.EventManager.DetachListener(this, ArenaManager.SimArenaFinishEvent);
        
        _cinematic.Stop();
        _cinematic = null;
        _active = true;
        
        _battleModel = null;
        _battleManager = null;
    }

    #region IEventListener 

    /// <summary>
    /// Dispatches by event name. The begin and finish handlers run only while _active, but the
    /// cancel event is always acted on. Every path returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt) 
    {
        string name = evt.GetName();
        
        if (name == BattleManager.CombatBeginEncounterEvent)                // Advance to the next wave or arena encounter
        {
            CombatBeginEncounterData data = evt.GetData() as CombatBeginEncounterData;
            if (_active) OnEncounterBegin(data);
        }
        else if (name == ArenaManager.SimArenaBeginEvent)                   // Monster Reign arena progress
        {
            SimArenaBeginData data = evt.GetData() as SimArenaBeginData;
            if (_active) OnArenaBegin(data);
        }
        else if (name == ArenaManager.SimArenaFinishEvent)                  // Monster Reign arena simulation has completed!
        {
            SimArenaFinishData data = evt.GetData() as SimArenaFinishData;
            if (_active) OnArenaFinish(data);
        }
        else if (name == BattleManager.CombatCancelEventName)               // Stop doing anything when we receive this event. 
        {
            _active = false;
        }
        
        return false;
    }

    #endregion

    #region Event Handling 
    
    private void OnArenaBegin(SimArenaBeginData data)
    {
    }
    
    /// <summary>
    /// Encounter index 0 is the arena's first wave and gets the full intro; any later index gets
    /// the shorter between-wave transition.
    /// </summary>
    private void OnEncounterBegin(CombatBeginEncounterData data)
    {
        if (data.EncounterIndex == 0)
        {
            PlayArenaIntro(data, true);
        } 
        else 
        {
            PlayEncounterTransition(data, true, true);
        }
    }

    private void OnArenaFinish(SimArenaFinishData data)
    {
        PlayArenaOutro(data.IsConquered);
    }

    #endregion

    #region Cinematic Manipulations 

    /// <summary>
    /// Looks up the current instance's scripted battle, then its arena prototype, and localizes the
    /// arena's world and region names as title and description.
    /// </summary>
    private void GetArenaDetails(out string scriptedBattleID, out string title, out string desc)
    {
        scriptedBattleID = _battleModel.CurrentBattleInstance.ScriptedBattle;
        ScriptedBattlePrototype scriptedProto = _battleModel.ProtoDB.GetPrototype<ScriptedBattlePrototype>(scriptedBattleID);
        ArenaPrototype arenaProto = _battleModel.ProtoDB.GetPrototype<ArenaPrototype>(scriptedProto.Arena);    
        title = _battleModel.LocalizationManager.T(arenaProto.WorldName);
        desc = _battleModel.LocalizationManager.T(arenaProto.RegionName);
    }

    /// <summary>
    /// Step order: first-time cutscene for this encounter, attackers placed, then camera sweep,
    /// title text and fade-in running together, then defenders beam in and the wave counter shows.
    /// The cutscene is added only while the profile records zero completions of this scripted
    /// battle.
    /// </summary>
    private void PlayArenaIntro(CombatBeginEncounterData data, bool showWaveCounter)
    {
        string scriptedBattleID;
        string title;
        string desc;
        GetArenaDetails(out scriptedBattleID, out title, out desc);
        ScriptedBattlePrototype scriptedProto = _battleModel.ProtoDB.GetPrototype<ScriptedBattlePrototype>(scriptedBattleID);
        int numCompleted = _battleModel.Profile.MapStateManager.GetNumBattlesCompleted(scriptedBattleID);  
        
        _cinematic.Reset();
        if (numCompleted == 0)
        {
            string cutscene = scriptedProto.Encounters[data.EncounterIndex].Cutscene;
            _cinematic.Add(new PlayCutsceneCinematicStep(cutscene));
        }
        // Passing null skips the beam choreography, so attackers appear directly, before the
        // fade-in step runs.
        _cinematic.Add(new SpawnCharactersArenaCinematicStep(null, data.AttackingCharacterPositions));
        _cinematic.Add(new ParallelCinematicStep(
            new PlayArenaCameraIntroCinematicStep(_battleModel.EncounterNodes.SelectedLayout),
            new PlayArenaTextIntroCinematicStep(title, desc),
            new FadeCameraArenaCinematicStep(true, FadeToColorController.STANDARD_FADE_DURATION)
            ));
        _cinematic.Add(new SpawnCharactersArenaCinematicStep(true, data.DefendingCharacterPositions));
        _cinematic.Add(new PlayEncounterIntroCinematicStep());
        _cinematic.Add(new ShowWaveNumberCinematicStep(data.EncounterIndex, data.TotalEncounters));
        // Queued last so the battle is told the transition is over only after every earlier step
        // has finished.
        _cinematic.Add(new QueueEventCinematicStep(BattleManager.CombatFinishedTransitionEvent, null));                       
        _cinematic.Play(_battleModel.CoroutineRunner, this);
    }
    
    /// <summary>
    /// Replays only the camera sweep and title text, with no fade, spawns or completion event. It
    /// resets the shared cinematic, so any sequence still playing is abandoned.
    /// </summary>
    public void ReplayCameraIntroOnly()
    {
        string scriptedBattleID;
        string title;
        string desc;
        GetArenaDetails(out scriptedBattleID, out title, out desc);
        
        _cinematic.Reset();
        _cinematic.Add(new ParallelCinematicStep(
            new PlayArenaCameraIntroCinematicStep(_battleModel.EncounterNodes.SelectedLayout),
            new PlayArenaTextIntroCinematicStep(title, desc)
            ));
        _cinematic.Play(_battleModel.CoroutineRunner, this);
    }
    
    /// <summary>
    /// Between waves: hide the counter, despawn dead defenders, play an optional first-time
    /// cutscene, beam in the new defenders, then show the counter for the new wave and queue the
    /// finished-transition event.
    /// </summary>
    private void PlayEncounterTransition(CombatBeginEncounterData data, bool playIntroCamera, bool showWaveCounter)
    {
        string scriptedBattleID = _battleModel.CurrentBattleInstance.ScriptedBattle;
        int numCompleted = _battleModel.Profile.MapStateManager.GetNumBattlesCompleted(scriptedBattleID);   
        
        _cinematic.Reset();
        _cinematic.Add(new HideWaveNumberCinematicStep());
        _cinematic.Add(new ClearDeadPerformersCinematicStep());
        if (numCompleted == 0)
        {
            ScriptedBattlePrototype scriptedProto = _battleModel.ProtoDB.GetPrototype<ScriptedBattlePrototype>(scriptedBattleID);
            string cutscene = scriptedProto.Encounters[data.EncounterIndex].Cutscene;
            _cinematic.Add(new PlayCutsceneCinematicStep(cutscene));
        }
        _cinematic.Add(new SpawnCharactersArenaCinematicStep(true, data.DefendingCharacterPositions));
        if (playIntroCamera)
        {
            _cinematic.Add(new PlayEncounterIntroCinematicStep());
        }
        _cinematic.Add(new ShowWaveNumberCinematicStep(data.EncounterIndex, data.TotalEncounters));
        _cinematic.Add(new QueueEventCinematicStep(BattleManager.CombatFinishedTransitionEvent, null));                       
        _cinematic.Play(_battleModel.CoroutineRunner, this);
    }
    
    /// <summary>
    /// Waits for all active choreographies before hiding the counter. On a win the end cutscene
    /// plays only on first completion. AllCombatPerformanceEndedEventName carries the victory flag
    /// as its data and is queued before the finished-transition event.
    /// </summary>
    private void PlayArenaOutro(bool victory)
    {
        _cinematic.Reset();
        _cinematic.Add(new WaitForChoreosToCompleteStep(_battleManager));
        _cinematic.Add(new HideWaveNumberCinematicStep());
        if (victory)
        {
            string scriptedBattleID = _battleModel.CurrentBattleInstance.ScriptedBattle;
            ScriptedBattlePrototype scriptedProto = _battleModel.ProtoDB.GetPrototype<ScriptedBattlePrototype>(scriptedBattleID);
            int numCompleted = _battleModel.Profile.MapStateManager.GetNumBattlesCompleted(scriptedBattleID);   
            if (numCompleted == 0)
            {
                string cutscene = scriptedProto.EndCutscene;
                _cinematic.Add(new PlayCutsceneCinematicStep(cutscene));
            }
        }
        _cinematic.Add(new QueueEventCinematicStep(TurnBasedCombatState.AllCombatPerformanceEndedEventName, victory));
        _cinematic.Add(new QueueEventCinematicStep(BattleManager.CombatFinishedTransitionEvent, null));        
        _cinematic.Play(_battleModel.CoroutineRunner, this);
    }

    #endregion
    
    /// <summary>
    /// Runs steps one after another. Call Reset, then Add steps, then Play; Add asserts that
    /// nothing is running, which Reset ensures by clearing the flag.
    /// </summary>
    private class ArenaCinematic
    {
        private bool _isRunning = false;
        /// <summary>
        /// Incremented by each run. A coroutine whose captured id no longer matches has been
        /// superseded and exits without touching the queue.
        /// </summary>
        private int _runId = 0;
        private Queue<IArenaCinematicStep> _steps = new Queue<IArenaCinematicStep> ();
        
        public ArenaCinematic() 
        {
        }       
        
        public bool IsRunning { get { return _isRunning; } }
        
        public void Play(MonoBehaviour coroutineRunder, ArenaPerformer arena)
        {
            // The coroutine runs on the given MonoBehaviour, not on the performer.
            coroutineRunder.StartCoroutine(PlayCinematicCoroutine(arena));
        }
        
        /// <summary>
        /// Each step's yielded values pass straight to Unity, so a step yielding null waits one
        /// frame. A step that yields nothing finishes in the same frame and the next step starts at
        /// once. PerformStep only creates the iterator, so the check right after it stops a
        /// superseded run before the step's code begins.
        /// </summary>
        private IEnumerator PlayCinematicCoroutine(ArenaPerformer arena)
        {
            int runId = ++_runId;
            _isRunning = true;

            while (_steps.Count > 0)
            {
                IArenaCinematicStep step = _steps.Dequeue();
                IEnumerator it = step.PerformStep(arena);
                if (!_isRunning || runId != _runId) break;
                
                while (it.MoveNext())
                {
                    yield return it.Current;
                    // Checked after every resume so Stop or a newer Play ends this run within one
                    // frame.
                    if (!_isRunning || runId != _runId) break;
                }
                if (!_isRunning || runId != _runId) break;
            }
            
            // A run that is still the latest drops any steps left in the queue, even after a break.
            if (runId == _runId)
            {
                _steps.Clear();
                _isRunning = false;
            }
        }
        
        public void Add(IArenaCinematicStep step)
        {
            DebugUtils.Assert(!_isRunning, "Trying to add steps while running");
            _steps.Enqueue(step);
        }
        
        /// <summary>
        /// The queue is shared with any coroutine still running; once Play starts the next run,
        /// that older coroutine sees a different run id and exits.
        /// </summary>
        public void Reset()
        {
            _isRunning = false;
            _steps.Clear();
        }
        
        /// <summary>
        /// Keeps the queue; the running coroutine sees the flag cleared while its id is still
        /// current, breaks, and then clears the remaining steps.
        /// </summary>
        public void Stop()
        {
            _isRunning = false;
        }
    }
    
    /// <summary>
    /// A step is an iterator: its code runs as the runner advances it, and the step ends when the
    /// iterator finishes.
    /// </summary>
    private interface IArenaCinematicStep
    {
        IEnumerator PerformStep(ArenaPerformer arena);
    }
    
    /// <summary>
    /// Spawns each combatant ID at its node index and refreshes its health bar if the node has UI.
    /// It then optionally plays beam-in or beam-out choreography for all of them in one bulk batch.
    /// </summary>
    private class SpawnCharactersArenaCinematicStep : IArenaCinematicStep
    {
        /// <summary>
        /// null means no choreography; true beams in, false beams out.
        /// </summary>
        private bool? _isBeamIn;
        private Dictionary<string, int> _characterPositions;
        
        public SpawnCharactersArenaCinematicStep(bool? isBeamIn, Dictionary<string, int> characterPositions)
        {
            _isBeamIn = isBeamIn;
            _characterPositions = characterPositions;
        }

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            TacticalEncounterLayout layout = arena.BattleModel.EncounterNodes.SelectedLayout;
            foreach (KeyValuePair<string, int> p in _characterPositions)
            {
                layout.GetNodeSpawner(p.Value).SpawnCombatantByID(p.Key);
                TacticalPerformerUI uiSpawner = layout.GetNodeSpawnerUI(p.Value);
                if (uiSpawner != null)
                {
                    uiSpawner.UpdateHealthBar(layout.GetNodeSpawner(p.Value).Performer.transform);
                }
            }
            // Yields one frame per performer found not ready when checked. With three unready
            // performers the step waits at most three frames, not until all report ready.
            foreach (KeyValuePair<string, int> p in _characterPositions)
            {
                if (!layout.GetNodeSpawner(p.Value).IsPerformerReady())
                {
                    yield return null;
                }
            }
            
            if (_isBeamIn != null)
            {
                bool beamIn = _isBeamIn.Value;
                
                // Switch to bulk choreo and add all 
                ChoreographySequencer seq = RalveRen.Instance.GetBattleManager().View as ChoreographySequencer;
                // Every character's beam choreography is added between Begin and End, so they are
                // submitted together as one batch.
                seq.BeginBulkExecuteChoreography();
                foreach (KeyValuePair<string, int> p in _characterPositions)
                {
                    TacticalPerformer performer = layout.GetNodeSpawner(p.Value).Performer;
                    
                    // Preload visibility first.
                    if (beamIn) performer.SetVisibility(false);
                    
                    string choreo;
                    int faction = performer.Config.FactionID;
                    // The choreography name depends on whether the performer's faction ID is the
                    // attacker faction or any other.
                    if (faction == BattleManager.AttackerFactionID)
                    {
                        choreo = beamIn ? "beam_in_attacker" : "beam_out_attacker";
                    }
                    else
                    {
                        choreo = beamIn ? "beam_in_defender" : "beam_out_defender";
                    }
                    
                    seq.AddBulkExecuteChoreography(choreo, p.Key, new List<string>(), false);
                }
                seq.EndBulkExecuteChoreography(true);
            }
        }
    }   
    
	/// <summary>
	/// Starts a black fade and waits until the fader's completion callback fires; the flag is
	/// cleared at the start, so the same instance can be performed again.
	/// </summary>
	private class FadeCameraArenaCinematicStep : IArenaCinematicStep
	{
        private bool _fadeIn;
        private float _duration;
        private bool _isComplete;
		public FadeCameraArenaCinematicStep(bool fadeIn, float duration)
        {
            _fadeIn = fadeIn;
            _duration = duration;
            _isComplete = false;
        }

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            _isComplete = false;
            
            if (_fadeIn)
            {
                arena.Fader.FadeIn(Color.black, _duration, OnFadeComplete);
            }
            else
            {
                arena.Fader.FadeOut(Color.black, _duration, OnFadeComplete);
            }

            while(!_isComplete) yield return null;

        }

        private void OnFadeComplete()
        {
            _isComplete = true;
        }
    }
    
    /// <summary>
    /// Queues the event and ends without yielding, so it takes no frame in the sequence.
    /// </summary>
    private class QueueEventCinematicStep : IArenaCinematicStep
    {
        private string _eventName;
        private object _eventData;
        public QueueEventCinematicStep(string eventName, object eventData = null)
        {
            _eventName = eventName;
            _eventData = eventData;
        }

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            arena.BattleModel.EventManager.QueueEvent(new ObjectEvent(_eventName, _eventData));
            yield break;
        }
    }       
    
    /// <summary>
    /// Shows the wave counter UI directly and waits for its done callback; showFight is set only
    /// for wave index 0.
    /// </summary>
    private class ShowWaveCounterCinematicStep : IArenaCinematicStep
    {
        private int _waveNum;
        private int _numWaves;
        private bool _isComplete;
        public ShowWaveCounterCinematicStep(int waveNumber, int numWaves)
        {
            _waveNum = waveNumber;
            _numWaves = numWaves;
            _isComplete = false;
        }

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            _isComplete = false;
            var data = new WaveCounterUIController.WaveCounterUIControllerParams();
            data.waveNumber = _waveNum;
            data.totalWaves = _numWaves;
            data.onDoneCallback = OnComplete;
            data.showFight = _waveNum == 0;
            WaveCounterUIController.Show(data);

            while (!_isComplete) yield return null;
        }

        private void OnComplete()
        {
            _isComplete = true;
        }
    }   
    
    /// <summary>
    /// Marks itself complete at construction when the layout has no intro camera transform.
    /// </summary>
    private class PlayArenaCameraIntroCinematicStep : IArenaCinematicStep
    {
        private TacticalEncounterLayout _layout;
        private bool _isComplete;
        public PlayArenaCameraIntroCinematicStep(TacticalEncounterLayout layout)
        {
            _layout = layout;
            _isComplete = false;

            if (layout.introCameraPosition == null)
            {
                _isComplete = true;
            }
        }

        /// <summary>
        /// Switches the camera to tactical mode and jumps it to the layout's intro transform and
        /// field of view. It then tweens position, rotation and field of view to the layout's
        /// camera node over introCameraDuration, using the layout's curves. Only the position
        /// tween's finish callback marks completion, so the step ends when that tween ends. With no
        /// camera or no intro transform it ends at once.
        /// </summary>
        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            // Force the user into tactical mode first.
            CombatCamera camera = Object.FindObjectOfType<CombatCamera>();
            if (camera != null)
            {
                camera.SwitchMode(CombatCameraStrategyKey.Tactical);
            }

            
            TacticalEncounterLayout layout = _layout;
            if (camera != null && layout.introCameraPosition != null)
            {
                TacticalCameraNode destCameraNode = layout.GetCameraNode();
                camera.transform.position = layout.introCameraPosition.position;
                camera.transform.rotation = layout.introCameraPosition.rotation;
                camera.CachedCamera.fieldOfView = layout.introCameraFoV;
                var posTween = TweenPosition.Begin(camera.gameObject, layout.introCameraDuration, destCameraNode.transform.position);
                posTween.method = UITweener.Method.Curve;
                posTween.animationCurve = layout.IntroPositionTweenCurve;
                EventDelegate.Add(posTween.onFinished, OnComplete, true);

                var rotTween = TweenRotationQuaternion.Begin(camera.gameObject, layout.introCameraDuration, destCameraNode.transform.rotation);
                rotTween.method = UITweener.Method.Curve;
                rotTween.animationCurve = layout.IntroRotationTweenCurve;
                var fovTween = TweenFOV.Begin(camera.gameObject, layout.introCameraDuration, destCameraNode.fov);
                fovTween.method = UITweener.Method.Curve;
                fovTween.animationCurve = layout.IntroFOVTweenCurve;
            }
            else
            {
                _isComplete = true;
            }

            while(!_isComplete) yield return null;
            
        }

        private void OnComplete()
        {
            _isComplete = true;
        }
    }   
    
    /// <summary>
    /// Completes immediately when both title and detail are null or empty; otherwise it shows the
    /// text and waits for the UI's onDone callback.
    /// </summary>
    private class PlayArenaTextIntroCinematicStep : IArenaCinematicStep
    {
        private ArenaIntroUIController.TextDefinition _arenaIntroText;
        private bool _isComplete;
        public PlayArenaTextIntroCinematicStep(string title, string detail)
        {
            _isComplete = false;
            _arenaIntroText = null;
                
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(detail))  
            {
                _isComplete = true;
            }
            else
            {
                _arenaIntroText = new ArenaIntroUIController.TextDefinition(title, detail);
                _arenaIntroText.onDone = OnComplete;
            }
        }

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            if (_arenaIntroText != null)
            {
                ArenaIntroUIController.Show(_arenaIntroText);
            }
            while(!_isComplete) yield return null;
            
        }
        private void OnComplete()
        {
            _isComplete = true;
        }
    }
    
    private class PlayEncounterIntroCinematicStep : IArenaCinematicStep
    {
        public PlayEncounterIntroCinematicStep()
        {
        }

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            yield break;
        }
    }        
    
    /// <summary>
    /// A null or empty cutscene name completes at construction and plays nothing.
    /// </summary>
    private class PlayCutsceneCinematicStep : IArenaCinematicStep
    {       
        private string _cutscene;
        private bool _isComplete = false;
        public PlayCutsceneCinematicStep(string cutscene)
        {
            _cutscene = cutscene;
            _isComplete = string.IsNullOrEmpty(cutscene);
        }

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            if (!string.IsNullOrEmpty(_cutscene))
            {
                RalveRen.Instance.GetCutsceneManager().PlayCutscene(_cutscene, OnCutsceneComplete, false, true);
            }
            while(!_isComplete) yield return null;

        }
        private void OnCutsceneComplete()
        {
            _isComplete = true;
        }
    }
    
    /// <summary>
    /// Sends the wave index and total as a two-element int array event, e.g. encounter 1 of 3 sends
    /// {1, 3}, and does not wait for the UI.
    /// </summary>
    private class ShowWaveNumberCinematicStep : IArenaCinematicStep
    {
        private int _waveNum;
        private int _numWaves;
        public ShowWaveNumberCinematicStep(int waveNumber, int numWaves)
        {
            _waveNum = waveNumber;
            _numWaves = numWaves;
        }

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            arena.BattleModel.EventManager.QueueEvent(new ObjectEvent(BattleUIController.ShowWaveCounterEvent, new int[] { _waveNum, _numWaves }));
            yield break;
        }
    }       
    
    /// <summary>
    /// Queues the hide event without waiting.
    /// </summary>
    private class HideWaveNumberCinematicStep : IArenaCinematicStep
    {
        public HideWaveNumberCinematicStep() {}

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            arena.BattleModel.EventManager.QueueEvent(new ObjectEvent(BattleUIController.HideWaveCounterEvent, null));
            yield break;
        }
    }   
    
    /// <summary>
    /// Despawns a dead combatant only if its node belongs to the defender faction; dead attackers
    /// keep their place.
    /// </summary>
    private class ClearDeadPerformersCinematicStep : IArenaCinematicStep
    {
        public ClearDeadPerformersCinematicStep() {}

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            TacticalEncounterLayout selectedLayout = arena.BattleModel.EncounterNodes.SelectedLayout;
            var combatants = new List<CombatantInstance>();
            arena.BattleModel.GetCurrentCombatants(combatants);
            for (int i = 0, imax = combatants.Count; i < imax; ++i)
            {
                CombatantInstance c = combatants[i];
                if (c.IsDead)
                {
                    TacticalEncounterLayout.TacticalEncounterNode node;
                    if (selectedLayout.TryGetNodeForCombatantID(c.Id, out node) && node.teamIndex == BattleManager.DefenderFactionID )
                    {
                        node.spawner.DespawnCombatant();
                    }
                }
            }
            yield break;
        }
    }   
    
    /// <summary>
    /// Runs several steps together. All iterators are created first; then each frame every
    /// unfinished one is advanced once and finished ones are dropped, until none remain. Values the
    /// sub-steps yield are ignored, so each advances exactly once per frame.
    /// </summary>
    private class ParallelCinematicStep : IArenaCinematicStep
    {
        private List<IArenaCinematicStep> _steps;
        private List<IEnumerator> _stepResults;
        /// <summary>
        /// Counts sub-steps still running and ends the loop at zero; with no sub-steps it starts at
        /// zero and the step ends after one pass.
        /// </summary>
        private int _numToComplete;
        private string _blockToken;
        public ParallelCinematicStep(params IArenaCinematicStep[] steps)
        {
            _steps = new List<IArenaCinematicStep>(steps);
            _stepResults = new List<IEnumerator>(steps.Length);
            _numToComplete = _steps.Count;
            _blockToken = string.Empty;
        }

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            for (int i = 0, imax = _steps.Count; i < imax; ++i)
            {
                IArenaCinematicStep s = _steps[i];
                _stepResults.Add(s.PerformStep(arena));
            }
            // The token from BlockPump is handed to UnblockPump at the end of every pass and
            // replaced by what that call returns.
            _blockToken = RalveRen.Instance.GetUIManager().BlockPump();
            do
            {
                ProcessStepResults();
                yield return null;
            }
            while(_numToComplete != 0);
        }
        
        private void ProcessStepResults()
        {
            for (int i = 0, imax = _stepResults.Count; i < imax; ++i)
            {
                IEnumerator results = _stepResults[i];
                if (!results.MoveNext())
                {
                    _numToComplete--;
                    // After removal the next entry shifts into slot i, so i and imax both step
                    // back to examine it. Example: with [A, B, C] and A finished at i 0, B moves
                    // to slot 0 and is checked next.
                    _stepResults.RemoveAt(i);
                    i--;
                    imax--;
                    continue;
                }
            }

            _blockToken = RalveRen.Instance.GetUIManager().UnblockPump(_blockToken);

        }
    }        
    
    /// <summary>
    /// Polls the battle manager's active choreography count each frame; if it is already zero, the
    /// step ends without taking a frame.
    /// </summary>
    private class WaitForChoreosToCompleteStep : IArenaCinematicStep
    {
        private BattleManager _battleManager;
        public WaitForChoreosToCompleteStep(BattleManager battleManager)
        {
            _battleManager = battleManager;
        }

        public IEnumerator PerformStep(ArenaPerformer arena)
        {
            while (_battleManager.ActiveChoreos > 0)
            {
                yield return null;
            }
        }
    }       
}
