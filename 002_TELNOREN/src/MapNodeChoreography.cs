/*
 * Builds and runs a sequence of map presentation steps, one after another, on a Unity coroutine.
 * Each nested performer class wraps one action behind Enter, Perform and Leave. These actions
 * include a wait, a callback, an NGUI tween, an asset load, a sound, an effect, link connection,
 * input toggling and camera focus. Each fluent builder method wraps its arguments in a performer,
 * appends it to a shared list and returns the same instance, so calls can be chained. Callers run
 * Setup first, because it creates the list, then Init, the builder calls and Begin; Execute walks
 * the list, and Teardown stops the coroutine and drops the list.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

public class MapNodeChoreography
{
    /// <summary>
    /// Base for every step. Enter and Leave do nothing, and the default Perform yields null once,
    /// so a step that only overrides Enter still takes one frame before the next step starts.
    /// Example: three Callback steps in a row fire on three successive frames.
    /// </summary>
    abstract class AbstractMapNodePerformer : IMapNodePerformer
    {
        public virtual void Enter() { }
        public virtual void Leave() { }
        public virtual IEnumerator Perform() { yield return null; }
    }

    class WaitMapNodePerformer : AbstractMapNodePerformer
    {
        float             _waitTime;
        public            WaitMapNodePerformer(float waitTime)    { _waitTime = waitTime; }
        /// <summary>
        /// Yields the wait object instead of blocking; Execute passes it on to the coroutine
        /// runner, and that is what makes the pause take effect.
        /// </summary>
        public override   IEnumerator Perform()                   { yield return TimeCache.WaitForSeconds(_waitTime); }
    }

    class CallbackNodePerformer : AbstractMapNodePerformer
    {
        Action            _callback;
        public            CallbackNodePerformer(Action callback)  { _callback = callback; }
        /// <summary>
        /// The callback is cleared after its first call, so it fires at most once even if Enter
        /// runs again. A null callback makes the step a one-frame no-op.
        /// </summary>
        public override   void Enter()                            { if (_callback != null) { _callback(); _callback = null; } }
    }

    class ScaleMapNodePerformer : AbstractMapNodePerformer
    {
        /// <summary>
        /// Set only by the tween's finished event; Perform polls it every frame.
        /// </summary>
        bool              _complete;
        MapNodeItem       _item;
        float             _duration;
        Vector3           _scaleTo;
        UITweener.Method  _method;

        public ScaleMapNodePerformer(MapNodeItem item, float duration, Vector3 scaleTo, UITweener.Method method) 
        { 
            _complete = false;
            _item = item; 
            _duration = duration; 
            _scaleTo = scaleTo; 
            _method = method;
        }

        public override void Enter() 
        { 
            // Starts an NGUI scale tween from the item's current scale. The finished handler is
            // registered as one-shot, so it is removed after it fires.
            TweenScale scale = TweenScale.Begin(_item.gameObject, _duration, _scaleTo);
            EventDelegate.Add(scale.onFinished, OnComplete, true);
            scale.method = _method;
        }

        public override IEnumerator Perform() 
        { 
            // Holds the whole choreography until OnComplete runs; if the tween never finishes, no
            // later step starts.
            while (_complete == false)
            {
                yield return null;
            }
        }

        void OnComplete()
        {
            _complete = true;
        }
    }

    class TranslateGameObjectMapNodePerformer : AbstractMapNodePerformer
    {
        bool              _complete;
        GameObject        _go;
        float             _duration;
        Vector3           _position;
        UITweener.Method  _method;

        public TranslateGameObjectMapNodePerformer(GameObject go, float duration, Vector3 position, UITweener.Method method) 
        { 
            _complete = false;
            _go = go; 
            _duration = duration; 
            _position = position; 
            _method = method;
        }

        public override void Enter() 
        { 
            // Tweens toward _position. Because worldSpace is set false, the target is read as a
            // local position relative to the object's parent.
            TweenPosition position = TweenPosition.Begin(_go, _duration, _position);
            EventDelegate.Add(position.onFinished, OnComplete, true);
            position.worldSpace = false;
            position.method = _method;
        }

        public override IEnumerator Perform() 
        { 
            // Waits for the tween's finished event, the same way as the scale step.
            while (_complete == false)
            {
                yield return null;
            }
        }

        public override void Leave()
        {
            // Only the reference is dropped; the moved object stays where the tween left it.
            _go = null;
        }

        void OnComplete()
        {
            _complete = true;
        }
    }

    class RefreshMapNodePerformer : AbstractMapNodePerformer
    {
        MapNodeItem       _item;

        public RefreshMapNodePerformer(MapNodeItem item) { _item = item; }
        /// <summary>
        /// Refreshes once on entry; the step then lasts the default single frame.
        /// </summary>
        public override void Enter() { _item.RefreshToCurrentState(); }
        public override void Leave() { _item = null; }
    }

    class LoadAssetMapNodePerformer : AbstractMapNodePerformer
    {
        /// <summary>
        /// Stays null until OnAssetLoaded stores the loaded handle; Leave releases it.
        /// </summary>
        AssetHandle<GameObject>               _handle;
        /// <summary>
        /// Parent for the spawned instance. When it is null the instance sits at scene root, where
        /// the local _position equals its world position.
        /// </summary>
        Transform                             _transform;
        Vector3                               _position;
        AssetManager                          _assetManager;
        bool                                  _asyncLoad;
        bool                                  _waitForAsyncLoad;
        bool                                  _complete;
        string                                _assetName;

        public LoadAssetMapNodePerformer(AssetManager assetManager, Transform item, string assetName, bool asyncLoad, bool waitForAsyncLoad)
        {
            _assetManager = assetManager;
            _transform = item;
            _position = Vector3.zero;
            _assetName = assetName;
            _asyncLoad = asyncLoad;
            _waitForAsyncLoad = waitForAsyncLoad;
            _complete = false;
            if (_handle != null)
            {
                _handle.Release();
                _handle = null;
            }
        }

        public LoadAssetMapNodePerformer(AssetManager assetManager, Vector3 position, string assetName, bool asyncLoad, bool waitForAsyncLoad)
        {
            _assetManager = assetManager;
            _transform = null;
            _position = position;
            _assetName = assetName;
            _asyncLoad = asyncLoad;
            _waitForAsyncLoad = waitForAsyncLoad;
            _complete = false;
            if (_handle != null)
            {
                _handle.Release();
                _handle = null;
            }
        }

        public override void Enter()
        {
            // Async without waiting marks the step complete at once, so Perform returns without
            // yielding and the next step starts in the same frame while the load goes on. Async
            // with waiting keeps Perform polling until OnAssetLoaded runs.
            if (_asyncLoad == true)
            {
                _assetManager.LoadAssetAsync<GameObject>(_assetName, OnAssetLoaded, null, false, false);

                if (_waitForAsyncLoad == false)
                {
                    _complete = true;
                }
            }
            else
            {
                // The sync path calls the same handler directly, so the instance already exists
                // and _complete is true before Enter returns.
                AssetHandle<GameObject> handle = _assetManager.LoadAssetSync<GameObject>(_assetName, false);
                OnAssetLoaded(handle, null);
            }
        }

        public override IEnumerator Perform()
        {
            while (_complete == false)
            {
                yield return null;
            }
        }

        public override void Leave()
        {
            _assetManager = null;
            // Kept while an async load is still pending, so the instance can still be parented.
            if (_handle != null)
            {
                _transform = null;
            }
            // Leave only releases the handle; it does not destroy the spawned instance.
            if (_handle != null)
            {
                _handle.Release();
                _handle = null;
            }
        }

        void OnAssetLoaded(AssetHandle<GameObject> handle, object param)
        {
            _handle = handle;
            // Spawns a copy of the loaded prefab and parents it. It then sets local position,
            // identity rotation and unit scale, so the parent's transform decides the final
            // placement.
            GameObject go = UnityEngine.Object.Instantiate(_handle.asset);
            Transform trans = go.transform;
            trans.parent = _transform;
            trans.localPosition = _position;
            trans.localRotation = Quaternion.identity;
            trans.localScale = Vector3.one;
            _complete = true;
        }
    }

    class PlaySoundMapNodePerformer : AbstractMapNodePerformer
    {
        SoundManager                          _soundManager;
        string                                _soundAssetName;
        Transform                             _transform;
        Vector3                               _position;
        bool                                  _is3DSound;
        bool                                  _loop;
        float                                 _volume;
        float                                 _delay;
        bool                                  _waitForSoundToLoad;
        /// <summary>
        /// Starts true when not waiting, so Perform returns at once; when waiting it starts false,
        /// and only the load callback sets it.
        /// </summary>
        bool                                  _isSoundLoaded;

        /// <summary>
        /// Attached variant: Enter plays the sound on the given transform.
        /// </summary>
        public PlaySoundMapNodePerformer(SoundManager soundManager, Transform transform, string soundAssetName, bool waitForSoundToLoad, bool loop, float volume, float delay)
        {
            _soundManager = soundManager;
            _soundAssetName = soundAssetName;
            _transform = transform;
            _position = Vector3.zero;
            _is3DSound = true;
            _loop = loop;
            _volume = volume;
            _delay = delay;
            _waitForSoundToLoad = waitForSoundToLoad;
            _isSoundLoaded = !waitForSoundToLoad;
        }

        /// <summary>
        /// Positional variant: Enter plays the sound at a fixed point.
        /// </summary>
        public PlaySoundMapNodePerformer(SoundManager soundManager, Vector3 position, string soundAssetName, bool waitForSoundToLoad, bool loop, float volume, float delay)
        {
            _soundManager = soundManager;
            _soundAssetName = soundAssetName;
            _transform = null;
            _position = position;
            _is3DSound = true;
            _loop = loop;
            _volume = volume;
            _delay = delay;
            _waitForSoundToLoad = waitForSoundToLoad;
            _isSoundLoaded = !waitForSoundToLoad;
        }

        /// <summary>
        /// Non-positional variant: setting _is3DSound false routes Enter to the plain PlaySound
        /// call.
        /// </summary>
        public PlaySoundMapNodePerformer(SoundManager soundManager, string soundAssetName, bool waitForSoundToLoad, bool loop, float volume, float delay)
        {
            _soundManager = soundManager;
            _soundAssetName = soundAssetName;
            _transform = null;
            _position = Vector3.zero;
            _is3DSound = false;
            _loop = loop;
            _volume = volume;
            _delay = delay;
            _waitForSoundToLoad = waitForSoundToLoad;
            _isSoundLoaded = !waitForSoundToLoad;
        }

        public override void Enter()
        {
            // Stays null unless waiting, so a fire-and-forget sound gets no completion callback.
            Action<int>      cb = null;

            if (_waitForSoundToLoad == true)
            {
                cb = OnSoundLoaded;
            }

            if (_is3DSound == true)
            {
                // A null transform given to the attached constructor falls through to PlaySoundAt,
                // using _position, which is Vector3.zero in that case.
                if (_transform != null)
                {
                    _soundManager.PlaySoundOn(_soundAssetName, _transform, cb, _loop, _volume, _delay);
                }
                else
                {
                    _soundManager.PlaySoundAt(_soundAssetName, _position, cb, _loop, _volume, _delay);
                }
            }
            else
            {
                _soundManager.PlaySound(_soundAssetName, cb, _loop, _volume, _delay, null);
            }
        }

        public override IEnumerator Perform()
        {
            while (_isSoundLoaded == false)
            {
                yield return null;
            }
        }

        public override void Leave()
        {
            _soundManager = null;
            _transform = null;
        }

        /// <summary>
        /// The channel argument is ignored; only the fact that loading finished matters here.
        /// </summary>
        void OnSoundLoaded(int channel)
        {
            _isSoundLoaded = true;
        }
    }

    class PlayUISoundNodePerformer : AbstractMapNodePerformer
    {
        UISoundManager _uiSoundManager;
        string _uiEvent;

        public PlayUISoundNodePerformer(UISoundManager uiSoundManager, string uiEvent)
        {
            _uiSoundManager = uiSoundManager;
            _uiEvent = uiEvent;
        }

        public override void Enter()
        {
            // Plays with zero delay and no callback; the step lasts the default single frame.
            _uiSoundManager.PlaySound(_uiEvent, 0f, null);
        }

        public override void Leave()
        {
            _uiSoundManager = null;
        }
    }

    class PlayAnimationNodePerformer : AbstractMapNodePerformer
    {
        MapNodeItem      _item;
        MapNodeAnimation _animation;

        public PlayAnimationNodePerformer(MapNodeItem item, MapNodeAnimation animation) { _item = item; _animation = animation; }
        /// <summary>
        /// The animation is only started; the step does not wait for it to end.
        /// </summary>
        public override void Enter() { _item.PlayAnimation(_animation); }
        public override void Leave() { _item = null; }
    }

    class SwtichStateNodePerformer : AbstractMapNodePerformer
    {
        MapNodeItem _item;
        string   _state;

        public SwtichStateNodePerformer(MapNodeItem item, string state) { _item = item; _state = state; }
        /// <summary>
        /// The state switch happens on entry, and the step lasts one frame.
        /// </summary>
        public override void Enter() { _item.SwitchToState(_state); }
        public override void Leave() { _item = null; }
    }

    class SendEventNodePerformer : AbstractMapNodePerformer
    {
        EventManager _eventManager;
        string       _eventName;
        object       _param;

        public SendEventNodePerformer(EventManager eventManager, string eventName, object param) { _eventManager = eventManager; _eventName = eventName; _param = param; }
        /// <summary>
        /// Wraps the name and payload in a new ObjectEvent and hands it to QueueEvent; the step
        /// does not wait for any listener.
        /// </summary>
        public override void Enter() { _eventManager.QueueEvent(new ObjectEvent(_eventName, _param)); }
        /// <summary>
        /// Clears every reference, the payload included, once the step ends.
        /// </summary>
        public override void Leave() { _eventManager = null; _eventName = null; _param = null; }
    }

    class PlayVFXNodePerformer : AbstractMapNodePerformer
    {
        VFXManager                            _vfxManager;
        string                                _vfxPrefabName;
        Transform                             _transform;
        Vector3                               _position;
        bool                                  _waitForVFXToLoad;
        /// <summary>
        /// Same pattern as the sound step: the flag is already true from construction when not
        /// waiting.
        /// </summary>
        bool                                  _isVFXLoaded;

        public PlayVFXNodePerformer(VFXManager vfxManager, Transform transform, string vfxPrefabName, bool waitForVFXToLoad)
        {
            _vfxManager = vfxManager;
            _vfxPrefabName = vfxPrefabName;
            _transform = transform;
            _position = Vector3.zero;
            _waitForVFXToLoad = waitForVFXToLoad;
            _isVFXLoaded = !waitForVFXToLoad;
        }

        public PlayVFXNodePerformer(VFXManager vfxManager, Vector3 position, string vfxPrefabName, bool waitForVFXToLoad)
        {
            _vfxManager = vfxManager;
            _vfxPrefabName = vfxPrefabName;
            _transform = null;
            _position = position;
            _waitForVFXToLoad = waitForVFXToLoad;
            _isVFXLoaded = !waitForVFXToLoad;
        }

        /// <summary>
        /// Here _position is an offset from the transform. With only a transform it is zero, and
        /// with only a position it is absolute.
        /// </summary>
        public PlayVFXNodePerformer(VFXManager vfxManager, Transform transform, Vector3 position, string vfxPrefabName, bool waitForVFXToLoad)
        {
            _vfxManager = vfxManager;
            _vfxPrefabName = vfxPrefabName;
            _transform = transform;
            _position = position;
            _waitForVFXToLoad = waitForVFXToLoad;
            _isVFXLoaded = !waitForVFXToLoad;
        }

        public override void Enter()
        {
            // OnVFXLoaded is always passed, so the effect is started when it arrives, whether or
            // not the step waits for it.
            _vfxManager.CreateEffect<VFXBase>(_vfxPrefabName, OnVFXLoaded, null);
        }

        void OnVFXLoaded(VFXBase v, object param)
        {
            v.SetAttactmentPoints(_transform, null);
            // Example: a transform at (1, 2, 0) with offset (0, 1, 0) gives (1, 3, 0); with no
            // transform the stored position is used as it is. The same point is passed as both
            // arguments of StartEffect.
            Vector3     p = _transform == null ? _position : _transform.position + _position;
            v.StartEffect(p, p);
            // Only the waiting variant needs to set the flag; otherwise it is already true.
            if (_waitForVFXToLoad == true)
            {
                _isVFXLoaded = true;
            }
        }
        public override IEnumerator Perform()
        {
            while (_isVFXLoaded == false)
            {
                yield return null;
            }
        }

        public override void Leave()
        {
            _vfxManager = null;
        }
    }

    class ConnectLinksNodePerformer : AbstractMapNodePerformer
    {
        VFXManager                      _vfxManager;
        /// <summary>
        /// Read from the map manager when the step is built, not when it runs, so links added
        /// between building and Begin are not included.
        /// </summary>
        List<MapNodeLink>               _links; 
        bool                            _waitForLinkToFinish;
        /// <summary>
        /// Counts link animations still running; it starts at the link count when waiting and at
        /// zero otherwise.
        /// </summary>
        int                             _numComplete;
        System.Action<MapNodeItem>      _onFinishedEndNodeCallback;

        public ConnectLinksNodePerformer(
            MapManager mapManager,
            VFXManager vfxManager,
            MapNodeItem startItem,
            bool waitForLinkToFinish,
            Action<MapNodeItem> onFinishedEndNodeCallback)
        {
            _vfxManager                 = vfxManager;
            _links                      = mapManager.GetLinksFromNode(startItem);
            _waitForLinkToFinish        = waitForLinkToFinish;
            // Example: three links with waiting start the count at 3. Each OnComplete takes one
            // off, and Perform continues at 0. Without waiting it starts at 0, so Perform goes
            // straight on.
            _numComplete                = waitForLinkToFinish ? _links.Count : 0;
            _onFinishedEndNodeCallback  = onFinishedEndNodeCallback;
        }

        public override void Enter()
        {
            Action  cb = null;
            if (_waitForLinkToFinish)
            {
                cb = OnComplete;
            }
            // Every link is started in the same frame; cb is null when not waiting, so no
            // completions are counted.
            _links.ForEach(x => { x.ConnectMapNodes(_vfxManager, cb, false); });
        }

        public override IEnumerator Perform()
        {
            while (_numComplete != 0)
            {
                yield return null;
            }
            if (_onFinishedEndNodeCallback != null)
            {
                // With no links the callback still fires once, with null, so the caller always
                // hears back. Otherwise it fires once per link, with that link's end node.
                if (_links.Count == 0)
                {
                    _onFinishedEndNodeCallback(null);
                }
                else
                {
                    _links.ForEach(x => { _onFinishedEndNodeCallback(x.LinkEnd); });
                }
            }
            // Cleared so the end-node callback runs only once.
            _onFinishedEndNodeCallback = null;
        }

        public override void Leave()
        {
            // Clears the list object returned by the map manager, then drops the reference.
            _links.Clear();
            _links = null;
            _vfxManager = null;
        }

        void OnComplete()
        {
            _numComplete --;
        }

    }

    class MapInputNodePerformer : AbstractMapNodePerformer
    {
        MapManager                            _mapManager;
        bool                                  _inputEnabled;

        public MapInputNodePerformer(MapManager mapManager, bool inputEnabled)
        {
            _mapManager = mapManager;
            _inputEnabled = inputEnabled;
        }

        public override void Enter()
        {
            // Applied on entry; undoing it takes a later SetInputEnabled step.
            _mapManager.SetInputEnabled(_inputEnabled);
        }

        public override void Leave()
        {
            _mapManager = null;
        }
    }

    class FocusNodePerformer : AbstractMapNodePerformer
    {
        MapManager                            _mapManager;
        string                                _nodeId;
        Vector3                               _position;
        bool                                  _cameraSnap;
        bool                                  _selectNode;

        public FocusNodePerformer(MapManager mapManager, string nodeId, bool cameraSnap, bool selectNode)
        {
            _mapManager = mapManager;
            _nodeId = nodeId;
            _position = Vector3.zero;
            _cameraSnap = cameraSnap;
            _selectNode = selectNode;
        }

        public FocusNodePerformer(MapManager mapManager, Vector3 position, bool cameraSnap)
        {
            _mapManager = mapManager;
            _nodeId = null;
            _position = position;
            _cameraSnap = cameraSnap;
            _selectNode = false;
        }

        public override void Enter()
        {
            // A null or empty node id selects point centering. The position constructor always
            // leaves the id null, so only the node-id constructor can reach the node path.
            if (string.IsNullOrEmpty(_nodeId))
            {
                _mapManager.CenterMapOnPoint(_position, _cameraSnap);
            }
            else
            {
                // The node path always passes the Easy difficulty level.
                _mapManager.CenterMapOnNode(_nodeId, _selectNode, MapPanelPvEUIController.DifficultyLevel.Easy, _cameraSnap);
            }
        }

        public override void Leave()
        {
            _mapManager = null;
        }
    }

    class UnfocusNodePerformer : AbstractMapNodePerformer
    {
        MapManager                            _mapManager;
        bool                                  _cameraSnap;

        public UnfocusNodePerformer(MapManager mapManager, bool cameraSnap)
        {
            _mapManager = mapManager;
            _cameraSnap = cameraSnap;
        }

        public override void Enter()
        {
            // Deselects through the map manager, forwarding cameraSnap.
            _mapManager.DeselectNode(_cameraSnap);
        }

        public override void Leave()
        {
            _mapManager = null;
        }
    }

    /// <summary>
    /// Hosts the coroutine. _routine is kept so Teardown can stop a sequence mid-run.
    /// </summary>
    MonoBehaviour                         _coroutineRunner;
    IEnumerator                           _routine;
    /// <summary>
    /// Index of the next performer to run. Only Init resets it, so it carries over between Begin
    /// calls.
    /// </summary>
    int                                   _currentPerformer;
    List<IMapNodePerformer>               _performers;
    MapNodeChoreographyState              _state;
    System.Action                         _onFinished;

    public MapNodeChoreographyState State { get { return _state; } }

    /// <summary>
    /// Generic, so any IMapNodePerformer can be appended; returns this for chaining. Setup must
    /// already have created the list.
    /// </summary>
    public MapNodeChoreography Add<T>(T performer) where T : IMapNodePerformer 
    {
        _performers.Add(performer);
        return this;
    }

    public MapNodeChoreography Init()
    {
        // Clears earlier steps and rewinds the index; call it before building a new sequence on a
        // reused instance.
        _performers.Clear();
        _currentPerformer = 0;
        return this;
    }
    /// <summary>
    /// Returns this unchanged, for use as the do-nothing branch of If.
    /// </summary>
    public MapNodeChoreography Empty()
    {
        return this;
    }
    /// <summary>
    /// Example: If(hasVfx, c =&gt; c.PlayVFXAt(...), c =&gt; c.Empty()) appends the effect step
    /// only when hasVfx is true. Both branches receive this instance, and what they return becomes
    /// the chain's result.
    /// </summary>
    public MapNodeChoreography If(bool condition, Func<MapNodeChoreography, MapNodeChoreography> success, Func<MapNodeChoreography, MapNodeChoreography> failure)
    {
        return condition ? success(this) : failure(this);
    }
    public MapNodeChoreography Wait(float waitTime)
    {
        return Add(new WaitMapNodePerformer(waitTime));
    }
    public MapNodeChoreography Callback(Action callback)
    {
        return Add(new CallbackNodePerformer(callback));
    }
    public MapNodeChoreography Scale(MapNodeItem item, float duration, Vector3 scaleTo, UITweener.Method method)
    {
        return Add(new ScaleMapNodePerformer(item, duration, scaleTo, method));
    }
    public MapNodeChoreography Unscale(MapNodeItem item, float duration, UITweener.Method method)
    {
        // Tweens the item back to its BaseScale, using the same step type as Scale.
        return Add(new ScaleMapNodePerformer(item, duration, item.BaseScale, method));
    }
    public MapNodeChoreography Translate(GameObject go, float duration, Vector3 position, UITweener.Method method)
    {
        return Add(new TranslateGameObjectMapNodePerformer(go, duration, position, method));
    }
    public MapNodeChoreography LoadAssetAt(AssetManager assetManager, Vector3 position, string assetName, bool asyncLoad, bool waitForAsyncLoad)
    {
        return Add(new LoadAssetMapNodePerformer(assetManager, position, assetName, asyncLoad, waitForAsyncLoad) );
    }
    public MapNodeChoreography LoadAssetOn(AssetManager assetManager, Transform transform, string assetName, bool asyncLoad, bool waitForAsyncLoad)
    {
        return Add(new LoadAssetMapNodePerformer(assetManager, transform, assetName, asyncLoad, waitForAsyncLoad));
    }

    public MapNodeChoreography RefreshNode(MapNodeItem item)
    {
        return Add( new RefreshMapNodePerformer(item) );
    }

    public MapNodeChoreography PlaySoundOn(SoundManager soundManager, Transform transform, string soundAssetName, bool waitForSoundToLoad, bool loop, float volume, float delay)
    {
        return Add(new PlaySoundMapNodePerformer(soundManager, transform, soundAssetName, waitForSoundToLoad, loop, volume, delay));
    }
    public MapNodeChoreography PlaySoundAt(SoundManager soundManager, Vector3 position, string soundAssetName, bool waitForSoundToLoad, bool loop, float volume, float delay)
    {
        return Add(new PlaySoundMapNodePerformer(soundManager, position, soundAssetName, waitForSoundToLoad, loop, volume, delay));
    }
    public MapNodeChoreography PlaySound(SoundManager soundManager, string soundAssetName, bool waitForSoundToLoad, bool loop, float volume, float delay)
    {
        return Add(new PlaySoundMapNodePerformer(soundManager, soundAssetName, waitForSoundToLoad, loop, volume, delay));
    }

    public MapNodeChoreography PlayUISound(UISoundManager uiSoundManager, string uiEvent)
    {
        return Add(new PlayUISoundNodePerformer(uiSoundManager, uiEvent));
    }
    public MapNodeChoreography SwitchToState(MapNodeItem item, string state)
    {
        return Add(new SwtichStateNodePerformer(item, state));
    }
    public MapNodeChoreography SendEvent(EventManager eventManager, string eventName, object param)
    {
        return Add(new SendEventNodePerformer(eventManager, eventName, param));
    }

    public MapNodeChoreography PlayVFXOn(VFXManager vfxManager, Transform transform, string vfxPrefabName, bool waitForVFXToLoad)
    {
        return Add(new PlayVFXNodePerformer(vfxManager, transform, vfxPrefabName, waitForVFXToLoad));
    }
    public MapNodeChoreography PlayVFXOn(VFXManager vfxManager, Transform transform, Vector3 offset, string vfxPrefabName, bool waitForVFXToLoad)
    {
        return Add(new PlayVFXNodePerformer(vfxManager, transform, offset, vfxPrefabName, waitForVFXToLoad));
    }
    public MapNodeChoreography PlayVFXAt(VFXManager vfxManager, Vector3 position, string vfxPrefabName, bool waitForVFXToLoad)
    {
        return Add(new PlayVFXNodePerformer(vfxManager, position, vfxPrefabName, waitForVFXToLoad));
    }

    public MapNodeChoreography ConnectLinks(MapManager mapManager, VFXManager vfxManager, MapNodeItem item, bool waitForLinkToFinish, Action<MapNodeItem> onFinishedEndNodeCallback)
    {
        return Add(new ConnectLinksNodePerformer(mapManager, vfxManager, item, waitForLinkToFinish, onFinishedEndNodeCallback));
    }
    public MapNodeChoreography SetInputEnabled(MapManager mapManager, bool inputEnabled)
    {
        return Add(new MapInputNodePerformer(mapManager, inputEnabled));
    }

    /// <summary>
    /// Focus the specified mapManager, nodeId, cameraSnap and selectNode.
    /// </summary>
    /// <returns>The focus.</returns>
    /// <param name="mapManager">Map manager.</param>
    /// <param name="nodeId">Node identifier.</param>
    /// <param name="cameraSnap">If set to <c>true</c> camera snap.</param>
    /// <param name="selectNode">If set to <c>true</c> select node.</param>
    public MapNodeChoreography Focus(MapManager mapManager, string nodeId, bool cameraSnap, bool selectNode)
    {
        return Add(new FocusNodePerformer(mapManager, nodeId, cameraSnap, selectNode));
    }

    /// <summary>
    /// Focus the specified mapManager, position and cameraSnap.
    /// </summary>
    /// <returns>The focus.</returns>
    /// <param name="mapManager">Map manager.</param>
    /// <param name="position">Position.</param>
    /// <param name="cameraSnap">If set to <c>true</c> camera snap.</param>
    public MapNodeChoreography Focus(MapManager mapManager, Vector3 position, bool cameraSnap)
    {
        return Add(new FocusNodePerformer(mapManager, position, cameraSnap));
    }

    public MapNodeChoreography Unfocus(MapManager mapManager, bool cameraSnap)
    {
        return Add(new UnfocusNodePerformer(mapManager, cameraSnap));
    }

    /// <summary>
    /// Must run before Init or any builder call, because it creates the performer list; it leaves
    /// the state Idle.
    /// </summary>
    public void Setup(MonoBehaviour coroutineRunner)
    {
        _coroutineRunner = coroutineRunner;
        _state  = MapNodeChoreographyState.Idle;
        _performers = new List<IMapNodePerformer>();
    }

    /// <summary>
    /// Stops a running sequence without calling onFinished or the current step's Leave.
    /// </summary>
    public void Teardown()
    {
        if (_routine != null)
        {
            _coroutineRunner.StopCoroutine(_routine);
            _routine = null;
        }
        _coroutineRunner = null;
        if (_performers != null)
        {
            _performers.Clear();
            _performers = null;
        }
    }

    /// <summary>
    /// If the index already equals the count, the state goes straight to Complete and only
    /// onFinished fires; this happens with an empty list or a finished run with no new Init. Unity
    /// runs a started coroutine up to its first yield, so the first step's Enter, or onFinished,
    /// runs before Begin returns.
    /// </summary>
    public void Begin(System.Action onFinished = null)
    {
        _onFinished             = onFinished;

        if (_currentPerformer == _performers.Count)
        {
            _state              = MapNodeChoreographyState.Complete;
        }
        else
        {
            _state              = MapNodeChoreographyState.Running;
        }

        _routine                = Execute();
        _coroutineRunner.StartCoroutine(_routine);
    }

    /// <summary>
    /// Drives the state machine until End. Each step's Perform is stepped by hand and every value
    /// it yields is passed on, so a wait yielded by a step is honored by the runner as if the step
    /// were the coroutine itself.
    /// </summary>
    IEnumerator Execute()
    {
        while (_state != MapNodeChoreographyState.End)
        {
            switch (_state)
            {
                case MapNodeChoreographyState.Idle:
                {
                    // Idle only yields, once per frame, until the state changes.
                    yield return null;
                    break;
                }
                case MapNodeChoreographyState.Running:
                {
                    IMapNodePerformer         performer = _performers[_currentPerformer];
                    performer.Enter();
                    IEnumerator routine = performer.Perform();
                    while (routine.MoveNext())
                    {
                        yield return routine.Current;
                    }
                    // Leave runs only after Perform has finished, and then the index moves on.
                    // Reaching the count switches to Complete, which the next loop pass handles
                    // without an extra frame.
                    performer.Leave();
                    _currentPerformer++;
                    if (_currentPerformer == _performers.Count)
                    {
                        _state = MapNodeChoreographyState.Complete;
                    }
                    break;
                }
                case MapNodeChoreographyState.Complete:
                {
                    if (_onFinished != null)
                    {
                        // Cleared after one call so onFinished cannot fire twice.
                        _onFinished();
                        _onFinished = null;
                    }
                    _state = MapNodeChoreographyState.End;
                    break;
                }
            }
        }
        // Cleared so Teardown does not try to stop a coroutine that has already ended.
        _routine = null;
    }
}
