/*
 * Works out which asset bundles a battle needs, downloads them, and preloads character models and
 * per-choreography assets and effects, with DEBUG defined for this file only. Setup walks the
 * current battle instance (scripted encounter cutscenes, common assets, defender and attacker
 * characters, arena music) to build a list of unique bundle names plus their dependencies. It also
 * starts async model loads that park instantiated characters far off-screen. Update requests every
 * bundle once no cutscene load is pending, and AllBundlesDownloaded and AllCharactersReady report
 * progress. Preloading fills a working list per character proto ID and choreography, loads each
 * entry by type and fires a callback once every entry has loaded; Teardown releases handles,
 * destroys models, ends effects and resets state.
 */
#define DEBUG
using UnityEngine;
using System.Collections.Generic;

public class BattleAssetManager
{
    /// <summary>
    /// Picks the loader StartLoading uses: VFX entries go through VFXManager.CreateEffect, the rest
    /// through a typed AssetManager.LoadAssetAsync.
    /// </summary>
    private enum BattleAssetType
    {
        GameObject,
        Texture2D,
        AudioClip,
        VFX,
    }

    /// <summary>
    /// One preloadable entry, identified by asset name, choreography and damage event; assetHandle
    /// is filled by the load callback and loaded is what OnAssetLoaded counts.
    /// </summary>
    private class BattleAsset
    {
        public string AssetName
        {
            get { return _assetName; }
            set { DebugUtils.Assert(!string.IsNullOrEmpty(value), "Asset name is empty!"); _assetName = value; }
        }

        public string ChoreographyID
        {
            get { return _choreographyId; }
            set { DebugUtils.Assert(!string.IsNullOrEmpty(value), "Choreography is empty!"); _choreographyId = value; }
        }

        public BattleAssetType Type;
        public IAssetHandle assetHandle;
        public int damageEvent;
        public bool loaded;

        private string _assetName;
        private string _choreographyId;
    }

    /// <summary>
    /// Used by DedupeBulkPreload: two entries match only when damage event, type, asset name and
    /// choreography are all equal; two nulls match, a null and a non-null never do.
    /// </summary>
    private class BattleAssetComparer : EqualityComparer<BattleAsset>
    {
        public override bool Equals(BattleAsset x, BattleAsset y)
        {

            if (x == null && y == null)
            {
                return true;
            }
            else if (x == null || y == null)
            {
                return false;
            }
            else if (x.damageEvent == y.damageEvent &&
                    x.Type == y.Type &&
                    x.AssetName == y.AssetName &&
                    x.ChoreographyID == y.ChoreographyID)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// XOR of the four parts, so entries that Equals treats as equal always hash alike, which
        /// HashSet needs. Example: two entries with damageEvent 3 and identical type, name and
        /// choreography give the same value.
        /// </summary>
        public override int GetHashCode(BattleAsset obj)
        {
            int value = obj.damageEvent;
            value ^= obj.Type.GetHashCode();
            value ^= obj.AssetName.GetHashCode();
            value ^= obj.ChoreographyID.GetHashCode();

            return value;
        }
    }

    /// <summary>
    /// One character model request; ready turns true only after the prefab has been instantiated
    /// and hidden.
    /// </summary>
    private class LoadedModel
    {
        public string ID;
        public GameObject go;
        public AssetHandle<GameObject> h;
        public bool ready;
    }

    /// <summary>
    /// A live effect instance keyed by prefab, choreography and damage event, searched by the
    /// GetVFX methods and pruned by Update once dead.
    /// </summary>
    private class LoadedVFX
    {
        public string prefab;
        public string choreographyID;
        public int damageEvent;
        public VFXBase vfx;
    }

    /// <summary>
    /// Bundle names to download; AddRequiredBundle keeps it free of repeats and
    /// LoadBundleDependencies appends dependencies at the end of Setup.
    /// </summary>
    private List<string> _requiredBundles = new List<string>();

    private bool _active;
    public bool Active { get { return _active; } }
    /// <summary>
    /// Incremented by every download callback and compared with _requiredBundles.Count.
    /// </summary>
    private int _bundlesDownloaded;
    /// <summary>
    /// Reports _loading, which only Update sets, when it issues the downloads; Setup itself leaves
    /// it false.
    /// </summary>
    public bool Started { get { return _loading; } }

    /// <summary>
    /// Per character proto ID asset lists, created empty on first lookup by
    /// GetListForCharacterProtoID.
    /// </summary>
    private Dictionary<string, List<BattleAsset>> _assetsForMoveByCharacterProtoID = new Dictionary<string, List<BattleAsset>>();
    /// <summary>
    /// Added to a model's position to keep it out of view while unclaimed, 10000 units on each
    /// axis, and subtracted again when it is claimed.
    /// </summary>
    static readonly Vector3 HiddenLoadtimeOffset = Vector3.one * 10000f;
    private List<LoadedModel> _loadedCharacters = new List<LoadedModel>();
    /// <summary>
    /// Cutscene loads still in flight; their pages add model bundles, so Update holds back
    /// downloads while this is above zero.
    /// </summary>
    private int _waitingCutscenes = 0;

    /// <summary>
    /// Order matters: all bundle names are gathered before LoadBundleDependencies reads the list,
    /// and _active is set last so the next Update can start downloading.
    /// </summary>
    public void Setup(RalveRen app)
    {
        _app = app;

        _bundlesDownloaded = 0;
        _lastList = new List<BattleAsset>();
        _loadedVFX = new List<LoadedVFX>();

        ProtoDBManager db = app.GetProtoDB();
        Profile profile = app.GetProfile();
        CutsceneManager cutscenes = app.GetCutsceneManager();
        OutpostManager outpostManager = profile.OutpostManager;

        BattleInstance battle = outpostManager.CurrentBattleInstance;

        AssetManifest manifest = app.GetAssetManifest();
        AssetManager manager = app.GetAssetManager();
        if (battle != null)
        {
            // A battle instance with no scripted battle ID is replaced by the one the outpost
            // manager holds for the same ID.
            if (battle.ScriptedBattle == null)
            {
                battle = outpostManager.GetBattleInstanceById(battle.ID);
            }

            ScriptedBattlePrototype scriptedBattle = db.GetPrototype<ScriptedBattlePrototype>(battle.ScriptedBattle);
            if (scriptedBattle != null)
            {
                // Encounters
                for (int i = 0; i < battle.Encounters.Count; i++)
                {
                    // Encounter indices past the end of the prototype's encounter array are
                    // skipped rather than read.
                    if (i < scriptedBattle.Encounters.Length)
                    {
                        EncounterData encounter = scriptedBattle.Encounters[i];
                        if (encounter != null)
                        {
                            AddAssetsFromScriptedEncounter(app, db, manifest, cutscenes, encounter);
                        }
                    }
                }
            }

            AddCommonAssetsToDownload(manifest);

            // Characters
            List<CharacterInstance> defenderOwnedCharacters = battle.DefenderCharacterData;
            for (int i = 0, n = defenderOwnedCharacters.Count; i < n; i++)
            {
                CharacterInstance character = defenderOwnedCharacters[i];
                // Defenders get material overrides and no UI assets; attackers get the reverse.
                AddCharacterAssetsToList(manager, manifest, db, character, false, true);
            }

            List<CharacterInstance> attackerOwnedCharacters = battle.AttackerCharacters;
            for (int i = 0, n = attackerOwnedCharacters.Count; i < n; i++)
            {
                CharacterInstance character = attackerOwnedCharacters[i];
                AddCharacterAssetsToList(manager, manifest, db, character, true, false);
            }

            // Adds the arena music bundle when the scripted battle and arena define one.
            AddAssetsForArena(manifest, db, battle);
        }

        LoadStaticBattleAssets();

        LoadBundleDependencies(manifest);

        // Downloads are not issued here; Update issues them once _waitingCutscenes reaches zero.
        _loading = false;
        _active = true;
    }

    public void Update()
    {
        // Starts downloads at most once per Setup: _loading becomes true below and stays so until
        // Teardown. With no required bundles nothing is requested and _loading never turns true.
        if (!_loading && _active && _requiredBundles.Count > 0)
        {
            if (_waitingCutscenes == 0)
            {
                AssetManager assetManager = _app.GetAssetManager();
                _loading = true;
                // Each bundle is requested once; every completion lands in OnBundleDownloaded.
                for (int i = 0, n = _requiredBundles.Count; i < n; i++)
                {
                    string bundleName = _requiredBundles[i];
                    assetManager.DownloadAsset(bundleName, OnBundleDownloaded, null);
                }
            }
        }

        // Prunes effects that are gone or dead; decrementing i and n keeps the loop on the element
        // shifted into the removed slot.
        if (_loadedVFX != null)
        {
            for (int i = 0, n = _loadedVFX.Count; i < n; i++)
            {
                LoadedVFX vfx = _loadedVFX[i];

                if (vfx.vfx == null || vfx.vfx.IsDead)
                {
                    _loadedVFX.RemoveAt(i);
                    i--;
                    n--;
                }
            }
        }
    }

    private void OnBundleDownloaded(string bundleName, object p)
    {
        // The bundle name is ignored, so any completion counts toward the total.
        _bundlesDownloaded++;
    }

    public bool AllBundlesDownloaded()
    {
        // True only after downloads were started and the callback count reached the list size.
        // Example: 6 required bundles and 6 callbacks give true; with zero required bundles
        // _loading stays false, so this stays false too.
        return _loading && !(_bundlesDownloaded < _requiredBundles.Count);
    }

    /// <summary>
    /// With no character models requested this returns true as soon as the bundles are in.
    /// </summary>
    public bool AllCharactersReady()
    {
        // first do we even have all bundles downloaded
        if (!AllBundlesDownloaded())
        {
            return false;
        }

        // next are they all here
        for (int i = 0; i < _loadedCharacters.Count; i++)
        {
            if (!_loadedCharacters[i].ready)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Takes the first model with the given ID, moves it back into view, makes it visible to the
    /// scene and lets its animator run off-screen. Returns null when no model matches or its load
    /// produced no instance.
    /// </summary>
    public GameObject ClaimCharacterModelByCharacterID(string characterID)
    {
        LoadedModel model = null;

        for (int i = 0; i < _loadedCharacters.Count; ++i)
        {
            if (_loadedCharacters[i].ID == characterID)
            {
                model = _loadedCharacters[i];
                break;
            }
        }

        if (model != null && model.go != null)
        {
            model.go.hideFlags = HideFlags.None;
            model.go.transform.position -= HiddenLoadtimeOffset;

            var animator = model.go.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            }
        }

        return model != null ? model.go : null;
    }

    /// <summary>
    /// Reverses ClaimCharacterModelByCharacterID's offset and animator change; the model stays in
    /// _loadedCharacters, so Teardown still destroys it.
    /// </summary>
    public void ReleaseCharacterModel(GameObject character)
    {
        character.transform.position += HiddenLoadtimeOffset;

        var animator = character.GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.cullingMode = AnimatorCullingMode.CullCompletely;
        }
    }

    /// <summary>
    /// Does nothing when the scripted battle prototype is missing; otherwise only the music track's
    /// bundle is recorded.
    /// </summary>
    private void AddAssetsForArena(AssetManifest m, ProtoDBManager protoDB, BattleInstance battle)
    {
        ScriptedBattlePrototype sbp = protoDB.GetPrototype<ScriptedBattlePrototype>(battle.ScriptedBattle);
        if (sbp == null)
        {
            return;
        }
        // Assumes the arena prototype exists; a null from that lookup throws here.
        ArenaPrototype ap = protoDB.GetPrototype<ArenaPrototype>(sbp.Arena);

        if (!string.IsNullOrEmpty(ap.MusicTrackAsset))
        {
            BattleAsset audio = new BattleAsset();
            audio.AssetName = ap.MusicTrackAsset;
            audio.Type = BattleAssetType.AudioClip;

            AddRequiredBundle(m, audio.AssetName);
        }
    }

    /// <summary>
    /// For each defender slot in the layout, finds the owned character whose ID matches the slot
    /// and adds its move bundles and model as a defender would be in Setup.
    /// </summary>
    public void AddAssetsForEncounter(AssetManager manager, AssetManifest manifest, ProtoDBManager protoDB, EncounterLayoutData layout, List<CharacterInstance> defenderOwnedCharacters)
    {
        if (layout != null)
        {
            // Defenders
            List<EncounterCharacterSlotMapping> defenders = layout.Defenders;
            for (int j = 0, m = defenders.Count; j < m; j++)
            {
                EncounterCharacterSlotMapping slotMap = defenders[j];
                CharacterInstance ci = defenderOwnedCharacters.Find(x => x.GetID() == slotMap.CharacterID);

                AddCharacterAssetsToList(manager, manifest, protoDB, ci, false, true);
            }
        }
    }

    /// <summary>
    /// Only the cutscene matters here; the counter is raised before LoadCutscene so it stays
    /// balanced even if the callback runs at once.
    /// </summary>
    private void AddAssetsFromScriptedEncounter(RalveRen app, ProtoDBManager protoDB, AssetManifest manifest, CutsceneManager cutscenes, EncounterData encounter)
    {
        if (!string.IsNullOrEmpty(encounter.Cutscene))
        {
            _waitingCutscenes++;
            cutscenes.LoadCutscene(encounter.Cutscene, OnCutsceneLoaded, false);
        }
    }

    /// <summary>
    /// For every dialogue line, builds a character instance from the line's proto ID and records
    /// its model bundle; loadCharacter is false, so no model is instantiated. The counter drops
    /// even when _app is null, so Update is never left waiting.
    /// </summary>
    private void OnCutsceneLoaded(CutsceneManager.Book cutscene)
    {
        if (_app != null)
        {
            AssetManager manager = _app.GetAssetManager();
            AssetManifest manifest = _app.GetAssetManifest();
            ProtoDBManager protoDB = _app.GetProtoDB();
            List<CutsceneManager.Page> pages = cutscene.Pages;

            for (int i = 0, n = pages.Count; i < n; i++)
            {
                CutsceneManager.Page page = pages[i];

                for (int j = 0, m = page.Lines.Count; j < m; j++)
                {
                    CutsceneManager.Line line = page.Lines[j];

                    CharacterInstance character = Helpers.GenerateCharacterInstance(_app, null, line.CharacterProtoId, 1);

                    LoadCharacterModelForCharacter(manager, manifest, protoDB, character, line.EnableMaterialOverride, false);
                }
            }
        }

        _waitingCutscenes--;
    }

    /// <summary>
    /// Releases move asset handles, destroys character instances and frees their handles, ends
    /// tracked effects, releases the working list, then clears bookkeeping and state so Setup can
    /// run again.
    /// </summary>
    public void Teardown()
    {
        // Moves/VFX
        foreach (KeyValuePair<string, List<BattleAsset>> protoIdAssets in _assetsForMoveByCharacterProtoID)
        {
            List<BattleAsset> assets = protoIdAssets.Value;

            TeardownList(assets);
            assets.Clear();
        }

        // Characters
        for (int i = 0; i < _loadedCharacters.Count; i++)
        {
            LoadedModel model = _loadedCharacters[i];

            if (model.go != null)
            {
                GameObject.Destroy(model.go);
                model.go = null;
            }

            if (model.h != null)
            {
                model.h.Release();
                model.h = null;
            }
        }
        _loadedCharacters.Clear();

        // Loaded VFX
        TeardownVFXList(_loadedVFX);
        _loadedVFX.Clear();

        // Misc
        TeardownList(_lastList);
        _lastList.Clear();

        // AH
        _assetsForMoveByCharacterProtoID.Clear();
        _requiredBundles.Clear();

        // State
        _loading = false;
        _bundlesDownloaded = 0;
        _active = false;
        _app = null;
    }

    /// <summary>
    /// Releases and clears each handle but leaves the entries in the list; callers clear it.
    /// </summary>
    private void TeardownList(List<BattleAsset> assets)
    {
        if (assets != null)
        {
            for (int i = 0, n = assets.Count; i < n; i++)
            {
                BattleAsset asset = assets[i];
                if (asset.assetHandle != null)
                {
                    asset.assetHandle.Release();
                    asset.assetHandle = null;
                }
            }
        }
    }

    /// <summary>
    /// Ends each tracked effect and drops the reference; the caller clears the list.
    /// </summary>
    private void TeardownVFXList(List<LoadedVFX> vfx)
    {
        if (vfx != null)
        {
            for (int i = 0, n = vfx.Count; i < n; i++)
            {
                LoadedVFX loadedVFX = vfx[i];
                if (loadedVFX.vfx != null)
                {
                    loadedVFX.vfx.EndEffect();
                    loadedVFX.vfx = null;
                }
            }
        }
    }

    private List<LoadedVFX> _loadedVFX;

    /// <summary>
    /// Rebuilt by OnAssetLoaded as the number of loaded entries in _lastList.
    /// </summary>
    private int _numLoaded;
    /// <summary>
    /// Completion callback for the current preload; cleared after it fires so it runs once.
    /// </summary>
    private System.Action _loadingCB;

    /// <summary>
    /// The working preload list; entries are shared with the per-proto lists, so releasing here
    /// also clears their handles.
    /// </summary>
    private List<BattleAsset> _lastList;
    private RalveRen _app;
    private bool _loading;

    /// <summary>
    /// Releases the previous working list, copies in the entries for this proto ID and
    /// choreography, and either starts loading them or calls cb at once when none match.
    /// </summary>
    public void PreloadAssetsForProtoID(AssetManager manager, VFXManager vfxManager, string characterProtoID, string choreographyID, System.Action cb)
    {
        if (_lastList != null)
        {
            TeardownList(_lastList);
            _lastList.Clear();
        }
        // Resets the count for the new list; loads still arriving from an earlier list do not add
        // to it.
        _numLoaded = 0;
        _loadingCB = cb;

        List<BattleAsset> list = GetListForCharacterProtoID(characterProtoID);

        // Only store ones that are gonna be used
        for (int i = 0, n = list.Count; i < n; i++)
        {
            BattleAsset asset = list[i];
            if (asset.ChoreographyID == choreographyID)
            {
                _lastList.Add(asset);
            }
        }

        if (_lastList.Count == 0)
        {
            if (_loadingCB != null)
            {
                _loadingCB();
                _loadingCB = null;
            }
        }
        else
        {
            StartLoading(_lastList, manager, vfxManager);
        }
    }

    /// <summary>
    /// Bulk sequence: StartBulkPreloadAssets, then any number of AddBulkPreloadAssetsForProtoID
    /// calls, optionally DedupeBulkPreload, then EndBulkPreloadAssets with the callback.
    /// </summary>
    public void StartBulkPreloadAssets()
    {
        if (_lastList != null)
        {
            TeardownList(_lastList);
            _lastList.Clear();
        }
        _numLoaded = 0;
        _loadingCB = null;
    }

    /// <summary>
    /// Appends matching entries without checking for repeats, so the same asset can appear once per
    /// call until DedupeBulkPreload runs.
    /// </summary>
    public void AddBulkPreloadAssetsForProtoID(string characterProtoID, string choreographyID)
    {
        List<BattleAsset> list = GetListForCharacterProtoID(characterProtoID);

        // Only store ones that will be used
        for (int i = 0, n = list.Count; i < n; i++)
        {
            BattleAsset asset = list[i];
            if (asset.ChoreographyID == choreographyID)
            {
                _lastList.Add(asset);
            }
        }
    }

    /// <summary>
    /// Collapses entries that BattleAssetComparer treats as equal, keeping the first one met; the
    /// list is rebuilt from the set, so its order is whatever the set yields.
    /// </summary>
    public void DedupeBulkPreload()
    {
        HashSet<BattleAsset> comp = new HashSet<BattleAsset>(new BattleAssetComparer());
        for (int i = 0, n = _lastList.Count; i < n; i++)
        {
            BattleAsset ba = _lastList[i];
            comp.Add(ba);
        }

        _lastList.Clear();
        _lastList.AddRange(comp);
    }

    /// <summary>
    /// Like the end of PreloadAssetsForProtoID: an empty list calls cb right away, otherwise it
    /// fires once every entry has loaded.
    /// </summary>
    public void EndBulkPreloadAssets(AssetManager manager, VFXManager vfxManager, System.Action cb)
    {
        _loadingCB = cb;

        if (_lastList.Count == 0)
        {
            if (_loadingCB != null)
            {
                _loadingCB();
                _loadingCB = null;
            }
        }
        else
        {
            StartLoading(_lastList, manager, vfxManager);
        }
    }

    /// <summary>
    /// Scans for an effect with the same damage event, choreography and prefab. An entry whose
    /// handle is not yet loaded ends the search with null; a running effect is cloned and the clone
    /// tracked and returned; an idle one is returned as is.
    /// </summary>
    public VFXBase GetVFXForDamageEventAndPrefab(VFXManager vfxManager, string choreographyID, int damageEvent, string prefabName)
    {
        VFXBase returnVFX = null;

        LoadedVFX newVFX = null;

        for (int i = 0, n = _loadedVFX.Count; i < n; i++)
        {
            LoadedVFX entry = _loadedVFX[i];
            if (entry.damageEvent == damageEvent &&
                entry.choreographyID == choreographyID &&
                entry.prefab == prefabName)
            {
                bool found = false;

                VFXBase vfx = entry.vfx;

                DebugUtils.Assert(vfx != null && vfx.assetHandle != null, "Could not load vfx: ", prefabName, " (", i, ")");

                if (!vfx.assetHandle.IsLoaded)
                {
                    // Assume this is correct and retry loading it
                    found = true;
                }
                else if (vfx != null && vfx.HasStarted && !vfx.IsDead)
                {
                    // If from a skin ownership change, this has to be cloned
                    VFXBase extraVfX = vfxManager.CloneEffect<VFXBase>(vfx);

                    newVFX = new LoadedVFX();
                    newVFX.prefab = entry.prefab;
                    newVFX.damageEvent = entry.damageEvent;
                    newVFX.vfx = extraVfX;
                    newVFX.choreographyID = entry.choreographyID;

                    returnVFX = extraVfX;
                    found = true;
                }
                else if (vfx != null)
                {
                    returnVFX = vfx;
                    found = true;
                }

                if (found)
                {
                    break;
                }
            }
        }

        if (newVFX != null)
        {
            _loadedVFX.Add(newVFX);
        }

        return returnVFX;
    }

    /// <summary>
    /// Same as GetVFXForDamageEventAndPrefab without the damage event and load check: entries with
    /// no effect are passed over, and the first usable match, or a clone of it when it is running,
    /// ends the search.
    /// </summary>
    public VFXBase GetVFXForPrefab(VFXManager vfxManager, string choreographyID, string prefabName)
    {
        VFXBase returnVFX = null;

        LoadedVFX newVFX = null;

        for (int i = 0, n = _loadedVFX.Count; i < n; i++)
        {
            LoadedVFX entry = _loadedVFX[i];
            if (entry.choreographyID == choreographyID &&
                entry.prefab == prefabName)
            {
                VFXBase vfx = entry.vfx;
                if (vfx != null && vfx.HasStarted && !vfx.IsDead)
                {
                    // If from a skin ownership change, this has to be cloned
                    VFXBase extraVfX = vfxManager.CloneEffect<VFXBase>(vfx);

                    newVFX = new LoadedVFX();
                    newVFX.prefab = entry.prefab;
                    newVFX.damageEvent = entry.damageEvent;
                    newVFX.vfx = extraVfX;
                    newVFX.choreographyID = entry.choreographyID;

                    returnVFX = extraVfX;
                }
                else if (vfx != null)
                {
                    returnVFX = vfx; ;
                }
            }

            if (returnVFX != null)
            {
                break;
            }
        }

        if (newVFX != null)
        {
            _loadedVFX.Add(newVFX);
        }

        return returnVFX;
    }

    //-----------------------------------------
    // Load asset
    //-----------------------------------------
    private void OnAssetLoaded(BattleAsset asset)
    {
        // Set before counting so this asset is included in the tally below.
        asset.loaded = true;

        // Counts the assets of the current list that have loaded, so loads from an earlier list
        // do not change the count; the callback fires once all of them are in.
        _numLoaded = 0;
        if (_lastList != null)
        {
            for (int i = 0, n = _lastList.Count; i < n; i++)
            {
                if (_lastList[i].loaded)
                {
                    _numLoaded++;
                }
            }
        }
        if (_loadingCB != null && _lastList != null && _numLoaded == _lastList.Count)
        {
            _loadingCB();
            _loadingCB = null;
        }
    }

    /// <summary>
    /// Clears every loaded flag before issuing requests so the count in OnAssetLoaded starts from
    /// zero; each request passes its entry as the callback parameter.
    /// </summary>
    private void StartLoading(List<BattleAsset> assets, AssetManager manager, VFXManager vfxManager)
    {
        for (int i = 0, n = assets.Count; i < n; i++)
        {
            BattleAsset asset = assets[i];
            asset.loaded = false;
            switch (asset.Type)
            {
                case BattleAssetType.GameObject:
                    manager.LoadAssetAsync<GameObject>(asset.AssetName, OnBattleAssetLoaded, asset, false, false);
                    break;
                case BattleAssetType.Texture2D:
                    manager.LoadAssetAsync<Texture2D>(asset.AssetName, OnBattleAssetLoaded, asset, false, false);
                    break;
                case BattleAssetType.AudioClip:
                    manager.LoadAssetAsync<AudioClip>(asset.AssetName, OnBattleAssetLoaded, asset, false, false);
                    break;
                case BattleAssetType.VFX:
                    vfxManager.CreateEffect<VFXBase>(asset.AssetName, OnVFXBattleAssetLoaded, asset);
                    break;
                default:
                    // Unknown types get no request, so that entry never reports loaded.
                    DebugUtils.Assert(false, "BattleAssetManager does not know how to load type: ", asset.Type);
                    break;
            }
        }
    }

    /// <summary>
    /// Shared by all three typed loads; the callback parameter is the BattleAsset passed in
    /// StartLoading.
    /// </summary>
    private void OnBattleAssetLoaded<T>(AssetHandle<T> handle, object callbackParam) where T : Object
    {
        BattleAsset asset = callbackParam as BattleAsset;
        asset.assetHandle = handle;
        OnAssetLoaded(asset);
    }

    /// <summary>
    /// Keeps the effect's handle for release and also tracks the effect so the GetVFX lookups can
    /// find it.
    /// </summary>
    private void OnVFXBattleAssetLoaded(VFXBase vfx, object callbackParam)
    {
        BattleAsset asset = callbackParam as BattleAsset;
        asset.assetHandle = vfx.assetHandle;
        OnAssetLoaded(asset);

        LoadedVFX extraVFX = new LoadedVFX();
        extraVFX.prefab = asset.AssetName;
        extraVFX.damageEvent = asset.damageEvent;
        extraVFX.vfx = vfx;
        extraVFX.choreographyID = asset.ChoreographyID;

        _loadedVFX.Add(extraVFX);
    }

    /// <summary>
    /// Each name is resolved to its bundle through the manifest; names with no bundle add nothing.
    /// </summary>
    private void AddCommonAssetsToDownload(AssetManifest manifest)
    {
        string[] commonAssets = {
                        "beam_in_attacker",
                        "beam_in_attacker_leader",
                        "beam_in_defender",
                        "beam_in_defender_leader",
                        "death_attacker",
                        "death_defender",
                        "apply_damage",
        };

        for (int i = 0, n = commonAssets.Length; i < n; i++)
        {
            string assetName = commonAssets[i];
            AddRequiredBundle(manifest, assetName);
        }
    }


    //-----------------------------------------
    // populate the load list
    //-----------------------------------------
    public void AddCharacterAssetsToList(AssetManager manager, AssetManifest manifest, ProtoDBManager protoDB, CharacterInstance character, bool includeUI, bool useMaterialsOverride)
    {
        // Adds the bundle of each move's choreography and of every nested ability choreography,
        // then requests the character model; portrait and icon bundles are added only when
        // includeUI is true.
        List<MoveModel> moves = character.moveList;
        for (int j = 0, m = moves.Count; j < m; j++)
        {
            MoveModel move = moves[j];
            
            string choreographyId = move.ChoreographyId;

            if (!string.IsNullOrEmpty(choreographyId))
            {
                AddRequiredBundle(manifest, choreographyId);
            }

            AddCombatAbilityChoreographiesToList(manifest, move.Abilities);
        }

        LoadCharacterModelForCharacter(manager, manifest, protoDB, character, useMaterialsOverride, true);

        if (includeUI)
        {
            LoadUIForCharacter(manifest, protoDB, character, moves);
        }
    }

    /// <summary>
    /// Recurses into each ability's own abilities, so nested choreographies at any depth are added.
    /// </summary>
    private void AddCombatAbilityChoreographiesToList(AssetManifest manifest, List<CombatAbility> abilities)
    {
        for (int j = 0, m = abilities.Count; j < m; j++)
        {
            CombatAbility ability = abilities[j];
            
            string choreographyId = ability.ChoreographyId;

            if (!string.IsNullOrEmpty(choreographyId))
            {
                AddRequiredBundle(manifest, choreographyId);
            }

            AddCombatAbilityChoreographiesToList(manifest, ability.Abilities);
        }
    }


    //---------------------------------------

    private string GetBundleName(AssetManifest m, string assetName)
    {
        // Only the bundle name is kept; the checksum and type outputs are discarded.
        uint crc;
        int type;
        string bundle = m.GetBundleName(assetName, out crc, out type);
        return bundle;
    }

    /// <summary>
    /// Empty bundle names are skipped, and the linear Contains check keeps each bundle listed once.
    /// </summary>
    private void AddRequiredBundle(AssetManifest m, string assetName)
    {
        string bundle = GetBundleName(m, assetName);
        if (!string.IsNullOrEmpty(bundle) && !_requiredBundles.Contains(bundle))
        {
            _requiredBundles.Add(bundle);
        }
    }

    /// <summary>
    /// Records the bundle whether or not the entry is added; an entry with the same name,
    /// choreography and damage event already in the list is not added again, and type is not
    /// compared.
    /// </summary>
    private void AddBattleAssetToListAndDedupe(AssetManifest m, BattleAsset newAsset, List<BattleAsset> list)
    {
        AddRequiredBundle(m, newAsset.AssetName);

        if (list != null)
        {
            for (int i = 0, n = list.Count; i < n; i++)
            {
                BattleAsset battleAsset = list[i];
                if (battleAsset.AssetName == newAsset.AssetName &&
                    battleAsset.ChoreographyID == newAsset.ChoreographyID &&
                    battleAsset.damageEvent == newAsset.damageEvent)
                {
                    return;
                }
            }
            list.Add(newAsset);
        }
    }

    /// <summary>
    /// Always returns a list, creating and storing an empty one for an unseen proto ID.
    /// </summary>
    private List<BattleAsset> GetListForCharacterProtoID(string protoID)
    {
        List<BattleAsset> list = null;
        if (!_assetsForMoveByCharacterProtoID.TryGetValue(protoID, out list))
        {
            list = new List<BattleAsset>();
            _assetsForMoveByCharacterProtoID.Add(protoID, list);
        }
        return list;
    }

    /// <summary>
    /// Logs and returns when the character has no view entry; with loadCharacter false only the
    /// model bundle is recorded.
    /// </summary>
    private void LoadCharacterModelForCharacter(AssetManager assets, AssetManifest manifest, ProtoDBManager protoDB, CharacterInstance character, bool useMaterialsOverride, bool loadCharacter)
    {
        CharacterViewData.CharacterViewEntry viewEntry = character.ViewEntry;
        if (viewEntry == null)
        {
            Debug.LogError("BattleAssetManager::LoadCharacterModelForCharacter Missing View Entry for character: " + character.ProtoID);
            return;
        }

        // Just do one give or take of the model
        AddRequiredBundle(manifest, viewEntry.ModelPrefabAsset);

        if (loadCharacter)
        {
            LoadedModel newModel = new LoadedModel();

            newModel.ready = false;
            newModel.ID = character.ID;
            // Added before the load completes so AllCharactersReady waits on it.
            _loadedCharacters.Add(newModel);

            if (useMaterialsOverride)
            {
                assets.LoadAssetAsync<GameObject>(viewEntry.ModelPrefabAsset, OnCharacterAssetLoadCompleteWithMaterialOverride, newModel, false, false);
            }
            else
            {
                assets.LoadAssetAsync<GameObject>(viewEntry.ModelPrefabAsset, OnCharacterAssetLoadComplete, newModel, false, false);
            }
        }
    }

    /// <summary>
    /// When the asset is missing or Teardown has already cleared _app, the handle is kept but no
    /// instance is made and ready stays false.
    /// </summary>
    private void OnCharacterAssetLoadComplete(AssetHandle<GameObject> handle, object p)
    {
        LoadedModel lm = p as LoadedModel;
        lm.h = handle;
        if (handle.asset != null && _app != null)
        {
            lm.go = GameObject.Instantiate(handle.asset) as GameObject;

            // Keeps the instance across scene loads; Teardown destroys it explicitly.
            GameObject.DontDestroyOnLoad(lm.go);

            // Originally the culling didn't take in account off screen models
            lm.go.transform.position += HiddenLoadtimeOffset;

            var animator = lm.go.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.cullingMode = AnimatorCullingMode.CullCompletely;
            }

            lm.ready = true;
        }
    }

    private void OnCharacterAssetLoadCompleteWithMaterialOverride(AssetHandle<GameObject> handle, object p)
    {
        LoadedModel lm = p as LoadedModel;
        lm.h = handle;
        if (handle.asset != null && _app != null)
        {
            lm.go = GameObject.Instantiate(handle.asset) as GameObject;

            GameObject.DontDestroyOnLoad(lm.go);

            // Same as OnCharacterAssetLoadComplete, but first applies every material override
            // component found under the instance.
            MaterialOverrideLink[] overrides = lm.go.GetComponentsInChildren<MaterialOverrideLink>();
            if (overrides != null)
            {
                for (int i = 0; i < overrides.Length; i++)
                {
                    MaterialOverrideLink mol = overrides[i];

                    mol.SetupMaterialOverrides(_app.GetAssetManager(), false);
                }
            }

            // Originally the culling didn't take in account off screen models
            lm.go.transform.position += HiddenLoadtimeOffset;
            
            var animator = lm.go.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.cullingMode = AnimatorCullingMode.CullCompletely;
            }

            lm.ready = true;
        }
    }

    private void LoadStaticBattleAssets()
    {
    }

    /// <summary>
    /// Gathers the dependencies of every bundle listed so far into a set, so each one is appended
    /// only once; bundles added later, such as from cutscene callbacks, are not expanded here.
    /// </summary>
    private void LoadBundleDependencies(AssetManifest manifest)
    {
        HashSet<string> deps = new HashSet<string>();

        for (int i = 0, n = _requiredBundles.Count; i < n; i++)
        {
            string bundle = _requiredBundles[i];
            string[] dependencies = manifest.GetBundleDependenciesForBundle(bundle);
            if (dependencies != null)
            {
                for (int j = 0, m = dependencies.Length; j < m; j++)
                {
                    string dep = dependencies[j];

                    deps.Add(dep);
                }
            }
        }

        _requiredBundles.AddRange(deps);
    }

    /// <summary>
    /// Records the bundle of the asset named by the JSON string value; the index is not used.
    /// </summary>
    private void ForeachBattleAsset(int i, Json.Value v)
    {
        AssetManifest m = _app.GetAssetManifest();
        AddRequiredBundle(m, v.AsString);
    }

    /// <summary>
    /// Gathers the portrait and every non-empty move icon, then records the bundle for each.
    /// </summary>
    private void LoadUIForCharacter(AssetManifest manifest, ProtoDBManager protoDB, CharacterInstance character, List<MoveModel> moves)
    {
        List<string> uiAssets = new List<string>();

        string portrait = character.ViewEntry.Portrait;
        if (!string.IsNullOrEmpty(portrait))
        {
            uiAssets.Add(portrait);
        }

        for (int i = 0, n = moves.Count; i < n; ++i)
        {
            MoveModel move = moves[i];

            string icon = move.Icon;

            if (!string.IsNullOrEmpty(icon))
            {
                uiAssets.Add(icon);
            }
        }

        for (int i = 0, n = uiAssets.Count; i < n; i++)
        {
            string uiAssetName = uiAssets[i];
            AddRequiredBundle(manifest, uiAssetName);
        }
    }
}
