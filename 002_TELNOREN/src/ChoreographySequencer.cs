/*
 * Turns a filtered move history, a single timeline or a batch of choreography IDs into pooled
 * MoveSequence objects, preloads the choreography assets they need, and plays them on performers.
 * Update drives a state machine: Loading waits for the preload callback, LoadComplete links the
 * loaded handles and starts the root sequence or every sequence, Running waits until no sequence
 * is in progress, and Complete recycles all sequences and raises SequenceComplete. A child
 * sequence starts when its parent raises an animation trigger whose name matches the child's
 * AnimationEvent, or when the parent completes. Completion, triggers, hit reacts, interrupts and
 * combat end all arrive through HandleEvent. Setup must run before any other call.
 */
using System;
using System.Collections.Generic;

using UnityEngine;



public class ChoreographySequencer : IEventListener, IChoreographySequencer, IBattleView
{
    public static readonly string OnAnimationTriggerEventName = "OnAnimationTrigger";
    public static readonly string OnPlayHitReactEventName = "OnPlayHitReact";
    /// <summary>
    /// Event name matched against a child's AnimationEvent when its parent finishes, so children
    /// using it start after the parent rather than mid-animation.
    /// </summary>
    public static readonly string ChoreographyComplete = "ChoreographyComplete";
    public static readonly string SequenceBeginEventName = "SequenceBeginEventName";
    public static readonly string SequenceCompleteEventName = "SequenceComplete";

    RalveRen _app;
    EventManager _eventManager;
    BattleModel _battleModel;

    /// <summary>
    /// Read and advanced by Update each frame; the public entry points assert it is Idle before
    /// they begin.
    /// </summary>
    SequenceState _state;
    /// <summary>
    /// Pending preload request; destroyed once loading completes or when choreography is stopped.
    /// </summary>
    PreloadTask _loadingTask;

    /// <summary>
    /// Clones of the handles handed over by the preload callback; each one is released in
    /// ReleaseLoadedChoreographyHandles.
    /// </summary>
    List<AssetHandle<UnityEngine.Object>> _loadedChoroes;

    /// <summary>
    /// ID of the sequence Update starts on LoadComplete; a negative value means every sequence in
    /// _allSequences is started instead.
    /// </summary>
    long _rootMoveSequence;
    /// <summary>
    /// IDs started and not yet completed; when this empties during Running, the run moves to
    /// Complete.
    /// </summary>
    List<long> _inProgressSequences;
    /// <summary>
    /// Every sequence of the current run, whether it has started or not; each goes back to the pool
    /// when the run ends or is stopped.
    /// </summary>
    List<MoveSequence> _allSequences;
    /// <summary>
    /// A set, so a choreography requested by several bulk entries is preloaded only once.
    /// </summary>
    HashSet<string> _bulkChoreographies;

    GenericPool<MoveSequence> _sequencePool;

    #region Public

    public void Setup(RalveRen app, BattleModel battleModel)
    {
        // The counter is static and shared by every MoveSequence, so IDs restart at 1 on each
        // Setup.
        MoveSequence.MoveSequenceId = 1;

        _app = app;
        _battleModel = battleModel;

        _state = SequenceState.Idle;

        _eventManager = _app.GetEventManager();

        _allSequences = new List<MoveSequence>();
        _inProgressSequences = new List<long>();
        _bulkChoreographies = new HashSet<string>();
        _sequencePool = new GenericPool<MoveSequence>(CreateMoveSequence);

        _loadedChoroes = new List<AssetHandle<UnityEngine.Object>>();

        // Events
        _eventManager.AddListener(this, PerformancePlayerView.PerformanceCompletedEvent);
        _eventManager.AddListener(this, ChoreographyToolManager.ChoreographyToolInterruptChoregraphy);
        _eventManager.AddListener(this, OnAnimationTriggerEventName);
        _eventManager.AddListener(this, OnPlayHitReactEventName);

        _eventManager.AddListener(this, BattleManager.CombatFinishEvent);
    }

    public void Teardown()
    {
        _eventManager.DetachListener(this, PerformancePlayerView.PerformanceCompletedEvent);
        _eventManager.DetachListener(this, ChoreographyToolManager.ChoreographyToolInterruptChoregraphy);
        _eventManager.DetachListener(this, OnAnimationTriggerEventName);
        _eventManager.DetachListener(this, OnPlayHitReactEventName);
        _eventManager.DetachListener(this, BattleManager.CombatFinishEvent);


        _eventManager = null;
        _app = null;
        _battleModel = null;

        _state = SequenceState.Idle;

        _inProgressSequences.Clear();
        _inProgressSequences = null;

        _bulkChoreographies.Clear();
        _bulkChoreographies = null;

        // Handles must be released before the list is dropped, because nothing else holds them.
        ReleaseLoadedChoreographyHandles();
        _loadedChoroes = null;

        // Destroy all our MoveSequences
        _allSequences.ForEach(delegate(MoveSequence x)
        {
            x.Teardown();
            _sequencePool.PutObject(x);
        });
        _allSequences.Clear();
        _allSequences = null;

        _sequencePool.Drain();
    }

    public void Update()
    {
        switch (_state)
        {
            case SequenceState.Idle:
            break;

            case SequenceState.Loading:
            break;

            // Reached either from OnChoreographiesLoaded or directly from ExecuteChoreography,
            // which skips loading.
            case SequenceState.LoadComplete:
            _state = SequenceState.Running;
            // Runs before any sequence starts so that each one already holds its timeline when
            // Start checks for it.
            LinkMoveSequenceWithChorography();
            _app.GetPreloadManager().DestroyTask(ref _loadingTask);
            // Negative only after a bulk run ended with runAllSequences; then every sequence
            // starts at once rather than a single root.
            if (_rootMoveSequence < 0)
            {
                _allSequences.ForEach(RunMoveSequence);
            }
            else
            {
                MoveSequence move = GetMoveSequenceByID(_rootMoveSequence);
                RunMoveSequence(move);
            }
            break;

            case SequenceState.Running:
            // OnMoveSequenceComplete removes a finished ID and starts its children in the same
            // call, so the count reaches zero only when no child is left to start.
            int size = _inProgressSequences.Count;
            if (size == 0)
            {
                _state = SequenceState.Complete;
            }
            break;

            // Recycles every sequence and returns to Idle before raising SequenceComplete, so
            // listeners of that event already see CanExecuteMove return true.
            case SequenceState.Complete:
            // Destroy all our MoveSequences
            _allSequences.ForEach(delegate(MoveSequence x)
            {
                x.Teardown();
                _sequencePool.PutObject(x);
            });
            _allSequences.Clear();


            _state = SequenceState.Idle;
            _eventManager.TriggerEvent(new ObjectEvent(SequenceCompleteEventName, null));
            break;
        }
    }

    /// <summary>
    /// Immediately abandons choreography and any queued sequences
    /// </summary>
    public void StopAllChoreography()
    {
        // Listeners are notified only when there was something to abandon.
        bool notify = _allSequences.Count > 0;

        _allSequences.ForEach(delegate(MoveSequence x)
        {
            x.Teardown();
            _sequencePool.PutObject(x);
        });
        _allSequences.Clear();

        if (_loadingTask != null)
        {
            _app.GetPreloadManager().DestroyTask(ref _loadingTask);
        }

        _state = SequenceState.Idle;

        if (notify)
        {
            _eventManager.TriggerEvent(new ObjectEvent(SequenceCompleteEventName, null));
        }
    }

    public bool CanExecuteMove()
    {
        // Every entry point that starts a run asserts this state first.
        return _state == SequenceState.Idle;
    }

    public void ExecuteMove(MoveHistory moveHistory)
    {
        // We should not be calling this while anything is executing
        DebugUtils.Assert(_state == SequenceState.Idle, "Trying to execute a move while the sequencer is running");

        // Bulk load all the Timelines that we need to execute that timeline.
        _state = SequenceState.Loading;

        // Handles from the previous run are released before this run loads its own.
        ReleaseLoadedChoreographyHandles();

        // A null step means the move has nothing to play: the state returns to Idle and no begin
        // event is raised.
        ChoreographySequenceStep step = BattleSequenceFilter.FilterMoveHistory(moveHistory, _battleModel);

        if (step != null)
        {
            // The whole step tree is collected, so a choreography used by several steps is loaded
            // only once.
            List<string> allChoreoIDs = GetAllChoreographyIDs(step);
            
            _loadingTask = _app.GetPreloadManager().GetTask(_app, allChoreoIDs, OnChoreographiesLoaded);

            // Builds the full sequence tree at once; only the root is started later, and the rest
            // are started through parent events.
            MoveSequence firstSequence = GenerateMoveSequence(step);
            _rootMoveSequence = firstSequence.ID;
            // The begin event goes through the battle model's event manager, while completion is
            // raised through the app's event manager.
            _battleModel.EventManager.TriggerEvent(new ObjectEvent(SequenceBeginEventName, null));
        }
        else
        {
            _state = SequenceState.Idle;
        }
    }

    public void ExecuteChoreography(string choreographyID, ChoreographyTimeline timeline, string sourcePerformerID, List<string> targetPerformerIDs, bool useCinematicCameras)
    {
        DebugUtils.Assert(_state == SequenceState.Idle, "Trying to execute a move while the sequencer is running");

        // The timeline is already in hand, so loading is skipped. On the next Update, the link
        // step finds no loaded handle under the timeline's name in the freshly emptied list,
        // CloneChoreographyHandle receives null and ignores it, and the timeline set below stays
        // in place.
        _state = SequenceState.LoadComplete;
        ReleaseLoadedChoreographyHandles();

        MoveSequence sequence = _sequencePool.GetObject();
        // use the unique timeline name for idle animations
        sequence.Setup(timeline.name, sourcePerformerID, targetPerformerIDs, null, useCinematicCameras, false);
        sequence.SetChoreographyTimeline(timeline);

        AddMoveSequence(sequence);

        _rootMoveSequence = sequence.ID;
        _battleModel.EventManager.TriggerEvent(new ObjectEvent(SequenceBeginEventName, null));
    }

    public void BeginBulkExecuteChoreography()
    {
        DebugUtils.Assert(_state == SequenceState.Idle, "Trying to begin bulk execute while the sequencer is running");
        // Stays in this state while AddBulkExecuteChoreography calls collect sequences;
        // EndBulkExecuteChoreography starts loading.
        _state = SequenceState.BulkLoading;

        ReleaseLoadedChoreographyHandles();
        // No root chosen yet; the first added sequence takes the role.
        _rootMoveSequence = -1;
    }

    public void AddBulkExecuteChoreography(string choreographyID, string sourcePerformerID, List<string> targetPerformerIDs, bool useCinematicCameras)
    {
        DebugUtils.Assert(_state == SequenceState.BulkLoading, "Trying to add bulk execute while not in bulk loading mode");
        // Several sequences may share a choreography; the set keeps one load request per ID.
        _bulkChoreographies.Add(choreographyID);

        MoveSequence sequence = _sequencePool.GetObject();
        sequence.Setup(choreographyID, sourcePerformerID, targetPerformerIDs, null, useCinematicCameras, false);
        AddMoveSequence(sequence);

        // Only the first sequence added becomes the root.
        if (_rootMoveSequence < 0)
        {
            _rootMoveSequence = sequence.ID;
        }
    }

    public void EndBulkExecuteChoreography(bool runAllSequences)
    {
        DebugUtils.Assert(_state == SequenceState.BulkLoading, "Trying to end bulk execute while not in bulk loading mode");
        _state = SequenceState.Loading;

        // A copy of the set is handed to the preload task so that clearing the set on the next
        // line leaves the request unchanged.
        _loadingTask = _app.GetPreloadManager().GetTask(_app, new List<string>(_bulkChoreographies), OnChoreographiesLoaded);
        _bulkChoreographies.Clear();

        // True starts every added sequence once loading completes; otherwise only the first added
        // one is started.
        if (runAllSequences)
        {
            _rootMoveSequence = -1;
        }

        _battleModel.EventManager.TriggerEvent(new ObjectEvent(SequenceBeginEventName, null));
    }
    #endregion
    #region Local

    int SortMoveSequenceByID(MoveSequence x, MoveSequence y) { return (int)(x.ID - y.ID); }

    void AddMoveSequence(MoveSequence s) { _allSequences.Add(s); }
    /// <summary>
    /// A linear search over the run; it returns null when no sequence has the ID, for instance
    /// after Teardown reset it to -1.
    /// </summary>
    MoveSequence GetMoveSequenceByID(long id)
    {
        MoveSequence result = null;

        result = _allSequences.Find(delegate(MoveSequence x)
        {
            return x.ID == id;
        });

        return result;
    }


    /// <summary>
    /// The order of the returned IDs follows the HashSet and is not the order of the tree.
    /// </summary>
    List<string> GetAllChoreographyIDs(ChoreographySequenceStep step)
    {
        HashSet<string> allChoreos = new HashSet<string>();

        GetAllChoreographyIDs(step, allChoreos);

        return new List<string>(allChoreos);
    }

    /// <summary>
    /// Depth-first walk that skips null or empty IDs. For example, root "A" with children "B" and
    /// "A" yields the set {A, B}.
    /// </summary>
    void GetAllChoreographyIDs(ChoreographySequenceStep step, HashSet<string> allChoreos)
    {
        if (!string.IsNullOrEmpty(step.choreographyID))
        {
            allChoreos.Add(step.choreographyID);
        }

        if (step.children != null)
        {
            for (int i = 0, imax = step.children.Count; i < imax; ++i)
            {
                ChoreographySequenceStep child = step.children[i];
                GetAllChoreographyIDs(child, allChoreos);
            }
        }
    }

    /// <summary>
    /// Preload callback. The state it sets is acted on by the next Update, not here.
    /// </summary>
    void OnChoreographiesLoaded(List<AssetHandle<UnityEngine.Object>> handles)
    {
        _state = SequenceState.LoadComplete;

        // Relies on the list having been emptied beforehand, because List<T> throws when Capacity
        // is set below Count.
        _loadedChoroes.Capacity = handles.Count;
        for (int i = 0, imax = handles.Count; i < imax; ++i)
        {
            AssetHandle<UnityEngine.Object> handle = handles[i];
            // Each stored handle is a clone owned by this class and released later; the handles
            // passed in stay with the caller.
            _loadedChoroes.Add(handle.Clone());
        }
    }

    /// <summary>
    /// Pre-order build: a step's sequence is created, and so numbered, before its children, and
    /// each parent records its children's IDs in step order. For example, a root with two leaf
    /// children gets ID n, and the children get n+1 and n+2.
    /// </summary>
    MoveSequence GenerateMoveSequence(ChoreographySequenceStep step, MoveSequence parent = null)
    {
        MoveSequence s = _sequencePool.GetObject();
        s.Setup(step.choreographyID, step.sourcePerformerID, step.targetPerformerIDs, step.animationEvent, step.useCinematicCameras, step.forceSequence);
        AddMoveSequence(s);

        if (parent != null)
        {
            parent.Children.Add(s.ID);
        }

        if (step.children != null)
        {
            for (int i = 0, imax = step.children.Count; i < imax; ++i)
            {
                ChoreographySequenceStep childStep = step.children[i];
                GenerateMoveSequence(childStep, s);
            }
        }

        return s;
    }

    /// <summary>
    /// Matches each sequence to a loaded handle by asset name, taking the first match. Sequences
    /// without a match keep whatever timeline they already had, because a null handle is ignored.
    /// </summary>
    void LinkMoveSequenceWithChorography()
    {
        for (int i = 0, imax = _allSequences.Count; i < imax; ++i)
        {
            MoveSequence m = _allSequences[i];
            if (!string.IsNullOrEmpty(m.ChoreographyID))
            {
                AssetHandle<UnityEngine.Object> h = _loadedChoroes.Find(delegate(AssetHandle<UnityEngine.Object> x)
                {
                    return x.assetName == m.ChoreographyID;
                });
                m.CloneChoreographyHandle(h);
            }
        }
    }

    /// <summary>
    /// Called before each new run, on Teardown and at combat end. The sequences keep their own
    /// clones, so releasing these does not take away their timelines.
    /// </summary>
    void ReleaseLoadedChoreographyHandles()
    {
        _loadedChoroes.ForEach(delegate(AssetHandle<UnityEngine.Object> x)
        {
            x.Release();
        });
        _loadedChoroes.Clear();
    }

    public bool HandleEvent(IEvent e)
    {
        string name = e.GetName();
        if (name == PerformancePlayerView.PerformanceCompletedEvent)
        {
            // The data must be a boxed long; a boxed int would fail this unboxing cast.
            long sequenceID = (long)e.GetData();
            OnMoveSequenceComplete(sequenceID);
        }
        else if (name == OnAnimationTriggerEventName)
        {
            AnimationEventData data = (AnimationEventData)e.GetData();
            long sequenceID = data.sequenceID;
            string animationEvent = data.animationEvent;

            // Unnamed triggers are ignored; a named one starts the matching idle children of the
            // sequence that raised it.
            if (!string.IsNullOrEmpty(animationEvent))
            {
                MoveSequence m = GetMoveSequenceByID(sequenceID);
                if (m != null)
                {
                    ExecuteChildrenOfMoveSequenceForAnimationEvent(m, animationEvent);
                }
            }
        }
        else if (name == OnPlayHitReactEventName)
        {
            // A reaction runs a ready timeline with the roles swapped: the hit performer plays it,
            // and the original source is its only target.
            PlayHitReactEventData data = (PlayHitReactEventData)e.GetData();

            DebugUtils.Assert(data.timeline != null, "Null Timeline on ", OnPlayHitReactEventName, " for ", data.sourcePerformerID);
            // Without a timeline no sequence is created, and the event is left unhandled.
            if (data.timeline == null)
            {
                return false;
            }

            MoveSequence move = _sequencePool.GetObject();
            move.Setup(data.timeline.name, data.targetPerformerID, new List<string>() { data.sourcePerformerID }, data.animationEvent, false, data.foreceSequence);
            move.SetChoreographyTimeline(data.timeline);

            AddMoveSequence(move);

            // A negative parent ID leaves the reaction unlinked. If it is linked, it is already
            // running when the parent later scans its children, so it is never started a second
            // time.
            if (data.parentSequenceID >= 0)
            {
                MoveSequence parent = GetMoveSequenceByID(data.parentSequenceID);
                if (parent != null)
                {
                    parent.Children.Add(move.ID);
                }
            }
            
            // Started at once and counted as in progress, so a running batch does not reach
            // Complete until the reaction ends.
            RunMoveSequence(move);
        }
        else if (name == ChoreographyToolManager.ChoreographyToolInterruptChoregraphy)
        {
            StopAllChoreography();
        }
        else if (name == BattleManager.CombatFinishEvent)
        {
            // Only the shared loaded handles are released here; the sequences and their own clones
            // are left untouched.
            ReleaseLoadedChoreographyHandles();
        }
        // Every event is reported as not handled, including those acted on.
        return false;
    }

    void RunMoveSequence(MoveSequence sequence)
    {
        // The ID is recorded before Start, so a completion that Start raises at once, as it does
        // when there is no timeline, can find the ID to remove.
        _inProgressSequences.Add(sequence.ID);

        sequence.Start(_battleModel);
    }

    void OnMoveSequenceComplete(long id)
    {
        // List.Remove does nothing when the ID is absent.
        _inProgressSequences.Remove(id);
        MoveSequence move = GetMoveSequenceByID(id);

        if (move != null)
        {
            move.End();

            ExecuteChildrenOfMoveSequenceForAnimationEvent(move, ChoreographyComplete);
        }
    }

    /// <summary>
    /// A child starts only while idle and only when its AnimationEvent equals the event. For
    /// example, a parent with child A on "hit" and child B on ChoreographyComplete starts A at its
    /// "hit" trigger and B when it finishes; once started, neither is idle, so neither starts
    /// again.
    /// </summary>
    void ExecuteChildrenOfMoveSequenceForAnimationEvent(MoveSequence s, string animationEvent)
    {
        List<long> children = s.Children;

        for (int i = 0, imax = children.Count; i < imax; ++i)
        {
            long childID = children[i];
            MoveSequence child = GetMoveSequenceByID(childID);
            if (child.IsIdle)
            {
                if (child.AnimationEvent == animationEvent)
                {
                    RunMoveSequence(child);
                }
            }
        }
    }

    /// <summary>
    /// Factory the pool uses when it has no spare instance.
    /// </summary>
    MoveSequence CreateMoveSequence()
    {
        return new MoveSequence();
    }

    /// <summary>
    /// Gives a fresh pooled sequence the original's settings and its own clone of the handle, under
    /// a new ID, and attaches it to the parent when one is given.
    /// </summary>
    MoveSequence CloneMoveSequence(MoveSequence original, MoveSequence parent = null)
    {
        MoveSequence move = _sequencePool.GetObject();
        move.Setup(original.ChoreographyID, original.SourcePerformerID, original.TargetPerformerIDs, 
            original.AnimationEvent, original.UseCinematicCameras, original.ForceSequence);
        move.CloneChoreographyHandle(original.ChoreographyHandle);
        AddMoveSequence(move);

        if (parent != null)
        {
            parent.Children.Add(move.ID);
        }
        return move;
    }
    #endregion

    /// <summary>
    /// Payload of OnAnimationTrigger: which sequence raised which animation event.
    /// </summary>
    public struct AnimationEventData
    {
        public long sequenceID;
        public string animationEvent;
    }

    /// <summary>
    /// Payload of OnPlayHitReact; the timeline must be non-null.
    /// </summary>
    public struct PlayHitReactEventData
    {
        public ChoreographyTimeline timeline;
        public string sourcePerformerID;
        public string targetPerformerID;
        public string animationEvent;
        /// <summary>
        /// Negative when the reaction belongs to no sequence.
        /// </summary>
        public long parentSequenceID;
        public bool foreceSequence;
    }

    /// <summary>
    /// A normal cycle is Idle, then BulkLoading for bulk runs, Loading, LoadComplete, Running,
    /// Complete and Idle again; ExecuteChoreography jumps straight from Idle to LoadComplete.
    /// </summary>
    enum SequenceState
    {
        Idle,
        BulkLoading,
        Loading,
        LoadComplete,
        Running,
        Complete,
    }

    /// <summary>
    /// One pooled playback unit: a timeline played by a source performer on targets, with its
    /// children kept by ID.
    /// </summary>
    class MoveSequence
    {
        /// <summary>
        /// Static and shared by every instance; Setup takes the next value, so IDs never repeat
        /// within one run.
        /// </summary>
        public static long MoveSequenceId = 1;

        enum MoveSequenceState
        {
            Idle,
            Running,
            Complete,
        }

        /// <summary>
        /// Only sequences still Idle can be started through their parent's events.
        /// </summary>
        MoveSequenceState _state;

        long _id;
        string _choreographyID;
        string _sourcePerformerID;
        List<string> _targetPerformerIDs;
        string _animationEvent;
        /// <summary>
        /// Holds IDs rather than references, so each child is looked up through the sequencer when
        /// needed.
        /// </summary>
        List<long> _childIDs;

        /// <summary>
        /// A clone owned by this sequence; it is released in Teardown or when replaced.
        /// </summary>
        AssetHandle<UnityEngine.Object> _choreo;
        ChoreographyTimeline _timeline;
        PerformancePlayerView _player;

        bool _useCinematicCameras;
        bool _forceSequence;

        #region Public

        public MoveSequence()
        {

        }

        public bool IsIdle { get { return _state == MoveSequenceState.Idle; } }
        public bool IsComplete { get { return _state == MoveSequenceState.Complete; } }
        public List<long> Children { get { return _childIDs; } }
        public long ID { get { return _id; } }

        public string ChoreographyID { get { return _choreographyID; } }
        public string SourcePerformerID { get { return _sourcePerformerID; } }
        public List<string> TargetPerformerIDs { get { return _targetPerformerIDs; } }
        public string AnimationEvent { get { return _animationEvent; } }
        public bool UseCinematicCameras { get { return _useCinematicCameras; } }
        public bool ForceSequence { get { return _forceSequence; } }
        public AssetHandle<UnityEngine.Object> ChoreographyHandle { get { return _choreo; } }

        /// <summary>
        /// Every call takes a new ID and a new child list, even when the object is reused from the
        /// pool. A handle left from earlier use is released in Teardown rather than here.
        /// </summary>
        public void Setup(string choreographyID, string sourcePerformerID, List<string> targetPerformerIDs, string animationEvent, 
            bool useCinematicCameras, bool forceSequence)
        {
            _choreographyID = choreographyID;
            _sourcePerformerID = sourcePerformerID;
            _targetPerformerIDs = targetPerformerIDs;
            _animationEvent = animationEvent;
            _useCinematicCameras = useCinematicCameras;
            _forceSequence = forceSequence;

            _timeline = null;
            _player = null;

            _childIDs = new List<long>();

            _id = MoveSequenceId++;

            _state = MoveSequenceState.Idle;
        }

        /// <summary>
        /// Resetting the ID to -1 makes lookups with the old ID stop matching this pooled object.
        /// </summary>
        public void Teardown()
        {
            if (_choreo != null)
            {
                _choreo.Release();
                _choreo = null;
            }
            _timeline = null;
            _player = null;

            _childIDs.Clear();

            _id = -1;
        }

        /// <summary>
        /// A null handle is ignored. Otherwise the old clone is released before being replaced, and
        /// the timeline becomes null when the asset is not a ChoreographyTimeline.
        /// </summary>
        public void CloneChoreographyHandle(AssetHandle<UnityEngine.Object> handle)
        {
            if (handle != null)
            {
                if (_choreo != null)
                {
                    _choreo.Release();
                }

                _choreo = handle.Clone();
                _timeline = handle.asset as ChoreographyTimeline;
            }
        }

        /// <summary>
        /// Switches to a timeline supplied directly, dropping any loaded handle so the sequence no
        /// longer holds one.
        /// </summary>
        public void SetChoreographyTimeline(ChoreographyTimeline timeline)
        {
            if (_choreo != null)
            {
                _choreo.Release();
                _choreo = null;
            }

            _timeline = timeline;
        }

        public void Start(BattleModel battleModel)
        {
            _state = MoveSequenceState.Running;

            TacticalPerformer source = battleModel.GetPerformerByIdInCurrentLayout(_sourcePerformerID, false);

            // Reuses the player already attached to the source performer, or adds and sets one up
            // on first use.
            _player = source.GetComponent<PerformancePlayerView>();
            if (_player == null)
            {
                _player = source.gameObject.AddComponent<PerformancePlayerView>();
                _player.Setup(battleModel);
            }

            DebugUtils.Warn(_timeline != null, "No Timeline for ", _choreographyID, " by ", _sourcePerformerID);
            // Playback is skipped when there is no timeline or the timeline is named
            // "apply_damage". The sequence completes at once, refreshes each target's view, and
            // raises the apply-damage trigger before completion, so children waiting on either
            // event start.
            if (_timeline == null || _timeline.name == "apply_damage")
            {
                _state = MoveSequenceState.Complete;
                
                for (int i = 0, imax = _targetPerformerIDs.Count; i < imax; ++i)
                {
                    string targetId = _targetPerformerIDs[i];
                    battleModel.UpdateCombatantView(_sourcePerformerID, targetId);
                }

                battleModel.EventManager.TriggerEvent(new ObjectEvent(OnAnimationTriggerEventName, new AnimationEventData() {sequenceID = _id, animationEvent = ChoreographyNodeApplyDamage.TypeID}));
                battleModel.EventManager.TriggerEvent(new ObjectEvent(PerformancePlayerView.PerformanceCompletedEvent, _id));
            }
            else
            {
                // HandleEvent expects the end of playback to arrive as PerformanceCompletedEvent
                // carrying this ID.
                _player.Play(_id, _timeline, _choreo, _sourcePerformerID, _targetPerformerIDs, _useCinematicCameras, _forceSequence);
            }
        }

        public void End()
        {
            // Marking the sequence complete, not idle, keeps it from being started again before it
            // returns to the pool.
            _state = MoveSequenceState.Complete;
        }
        #endregion
    }
}
