/*
 * Serves as the base for every smoke-test state: each behavior returns a TransitionStatus and
 * fails unless a subclass overrides it. While a behavior returns InProgress the caller repeats it,
 * and a Complete result is usually paired with _smokeTool.SetState moving to the next state.
 * Shared helpers cover popup and cutscene dismissal, timed waits, sending messages to objects
 * found by path or by type, profiling, screenshots and debug server transactions. They reach the
 * game through the RalveRen singleton or through scene-wide object searches.
 */
using System.Collections.Generic;

public abstract class ISmokeToolState {
    /// <summary>
    /// InProgress asks the caller to repeat the same call, while Complete and Failed end the step.
    /// </summary>
    public enum TransitionStatus {
        InProgress,
        Complete,
        Failed
    }

    protected SmokeTool _smokeTool;
    /// <summary>
    /// These back WaitForSeconds only and persist across calls, so each state instance runs one
    /// wait at a time.
    /// </summary>
    private float _startTime;
    private bool _waitInProgress;
    /// <summary>
    /// This texture is static, so one texture is shared by all states and reused for every capture;
    /// it is sized once from the screen, so a later resolution change keeps the first size.
    /// </summary>
    private static UnityEngine.Texture2D s_lastScreenshot = null;

    public ISmokeToolState(SmokeTool smokeTool) {
        _smokeTool = smokeTool;
    }

    // Behaviors
    public virtual TransitionStatus GoToCampaignMap() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToSuperTeamScreen() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus BuildRandomSuperteam() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToBattle() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus WaitForObjectCreation(string objectName = null) {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus WaitForBeamIn(float timeout) {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus WaitForBattleToEnd() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus SetAutoMode(bool autoOn) {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus DebugKillWave() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToNextBattle() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus ReplayBattle() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToHeroesScreen() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToHeroProfile() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToHeroProfileForId(string characterId) {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToStore() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus PurchaseEnergy() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToRandomStoreTab() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToMissionsScreen() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToChoreographyTool() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus LoadScene(string newSceneID, string encounterName) {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus LoadCharacter(string characterProtoID, bool legendary) {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus ProfileMove(int moveIndex) {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus BuildSuperteamForIDs(string[] characterProtoIDs, int superTeam) {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToHeroChallenges() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToUpgradeEvents() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToLiveChallenge(string cardName) {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToPvP() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus GoToChat() {
        return TransitionStatus.Failed;
    }
    public virtual TransitionStatus SendChat(string message) {
        return TransitionStatus.Failed;
    }

    public virtual TransitionStatus GoToHome() {
        // An open popup is dismissed and InProgress returned, so popups are cleared one per call
        // before the top bar is used.
        if(TestAndDismissPopup()) {
            return TransitionStatus.InProgress;
        }
        UITopBarHub topBar = UnityEngine.Object.FindObjectOfType<UITopBarHub>();
        if(topBar == null) {
            return TransitionStatus.Failed;
        } else {
            topBar.OnHomeButtonClicked();
            _smokeTool.SetState(_smokeTool.State<WatchtowerSmokeState>());
            return TransitionStatus.Complete;
        }
    }

    public virtual TransitionStatus WaitForSeconds(float seconds) {
        // The first call starts the clock. With seconds 2 and a first call at t=10, calls return
        // InProgress until one at t>=12 completes and clears the flag, so the next wait starts
        // fresh.
        if(!_waitInProgress) {
            _waitInProgress = true;
            _startTime = UnityEngine.Time.realtimeSinceStartup;
        }

        if(UnityEngine.Time.realtimeSinceStartup - _startTime >= seconds) {
            _waitInProgress = false;
            return TransitionStatus.Complete;
        } else {
            return TransitionStatus.InProgress;
        }
    }

    public virtual TransitionStatus ForceSmokeState(string nextState) {
        // State(nextState) looks up a state by name, and its result goes straight to SetState.
        _smokeTool.SetState(_smokeTool.State(nextState));
        return TransitionStatus.Complete;
    }

    public virtual TransitionStatus TriggerObjectByPath(string path, string triggerMessage, string nextState) {
        UnityEngine.GameObject obj = UnityEngine.GameObject.Find(path);
        if(obj != null) {
            // With RequireReceiver, Unity logs an error when no component on the object handles
            // the message.
            obj.SendMessage(triggerMessage, UnityEngine.SendMessageOptions.RequireReceiver);
            _smokeTool.SetState(_smokeTool.State(nextState));
            return TransitionStatus.Complete;
        } else {
            LoggingManager.Log("Object at path not found: " + path);
            return TransitionStatus.Failed;
        }
    }
    public virtual TransitionStatus TriggerObject(string objectType, string objectName, int index, string triggerMessage, string nextState) {
        // Type.GetType needs a name that resolves from this assembly or an assembly-qualified
        // name; otherwise it returns null.
        System.Type searchType = System.Type.GetType(objectType);
        if(searchType == null) {
            LoggingManager.Log("Smoke Tool: Object Type does not exist: \"" + objectType + "\"");
            return TransitionStatus.Failed;
        }
        // The searched type must derive from MonoBehaviour for this array cast to hold.
        UnityEngine.MonoBehaviour[] objs = (UnityEngine.MonoBehaviour[])UnityEngine.Object.FindObjectsOfType(searchType);

        List<UnityEngine.GameObject> matches = new List<UnityEngine.GameObject>();
        for(int i = 0; i < objs.Length; ++i) {
            if(objs[i].name == objectName) {
                matches.Add(objs[i].gameObject);
            }
        }

        UnityEngine.GameObject obj = null;
        if(index < matches.Count) {
            // index counts from the end of the match list. With 3 matches, index 0 picks
            // matches[2] and index 2 picks matches[0], while index 3 or more finds nothing.
            obj = matches[matches.Count - index - 1];
        }

        if(obj == null) {
            LoggingManager.Log("Object of type: \"" + objectType + "\" named: \"" + objectName + "\" at index: " + index + " not found");
            return TransitionStatus.Failed;
        } else {
            obj.SendMessage(triggerMessage, UnityEngine.SendMessageOptions.RequireReceiver);
            _smokeTool.SetState(_smokeTool.State(nextState));
            return TransitionStatus.Complete;
        }
    }

    // Profiling
    public TransitionStatus ProfileCharacter() {
        // The game's CharacterAnimationController is preferred, with any Animator as the fallback,
        // and the GameObject of whichever is found is profiled.
        UnityEngine.Component characterAnimator = UnityEngine.Object.FindObjectOfType<CharacterAnimationController>();

        if(characterAnimator == null){
            characterAnimator = UnityEngine.Object.FindObjectOfType<UnityEngine.Animator>();
        }

        if(characterAnimator != null) {
            // A null profile fails the step without adding data.
            Profiling.CharacterProfile characterProfile = Profiling.ProfileCharacter(characterAnimator.gameObject);
            if(characterProfile != null) {
                SmokeToolProfiling.ProfilerData characterDataPoint = SmokeToolProfiling.CharacterSmokeProfilerData.From(characterProfile);
                _smokeTool.AddProfilerData(characterDataPoint);
                return TransitionStatus.Complete;
            } else {
                return TransitionStatus.Failed;
            }
        } else {
            return TransitionStatus.Failed;
        }
    }

    public virtual TransitionStatus ProfileEnvironment(HashSet<string> layers) {
        Profiling.EnvironmentProfile environmentProfile = Profiling.ProfileEnvironment(layers);
        if(environmentProfile != null) {
            SmokeToolProfiling.EnvironmentSmokeProfilerData environmentDataPoint = SmokeToolProfiling.EnvironmentSmokeProfilerData.From(environmentProfile);
            _smokeTool.AddProfilerData(environmentDataPoint);
            return TransitionStatus.Complete;
        } else {
            return TransitionStatus.Failed;
        }
    }

    public virtual TransitionStatus ProfileHardwareStats() {
        _smokeTool.CaptureHardwareStats();
        return TransitionStatus.Complete;
    }

    // Screenshots
    public TransitionStatus CaptureScreenshot() {
        // The capture runs on the app's coroutine runner at end of frame, so Complete is returned
        // before any pixels are read; with no app instance nothing is captured, but Complete is
        // still returned.
        if(RalveRen.Instance != null) {
            RalveRen.Instance.CoroutineRunner.StartCoroutine(CaptureScreenshotAtEndOfFrame());
        }

        return TransitionStatus.Complete;
    }
    
    // Debug Server Commands
    public TransitionStatus DebugGrantCurrency() {
        Json.Value jsonData = Json.Factory.CreateObject(new Dictionary<string, Json.Value>());
        // The reply callback is empty, so Complete means only that the request was sent, not that
        // the server applied it.
        RalveRen.Instance.GetProfile().SendProfileTransaction("DebugController", "GiveCurrency", jsonData, jsonValue => { }, null);
        return TransitionStatus.Complete;
    }
    
    public TransitionStatus DebugUnlockCharacters() {
        ProtoDBManager protoDB = RalveRen.Instance.GetProtoDB();
        string[] characterIDs = RalveRen.Instance.GetCharacterAttributeIndex().GetOwnableCharacterProtoIDs();
        List<string> showInStoreCharIDs = new List<string>();
        
        // Only ownable characters flagged showInStore are unlocked.
        foreach(string characterID in characterIDs){
            CharacterPrototype charProto = protoDB.GetPrototype<CharacterPrototype>(characterID);
            if(charProto.showInStore == true) {
                showInStoreCharIDs.Add(characterID);
            }
        }
        
        List<Json.Value> characterProtoValues = new List<Json.Value>();
        foreach(string charID in showInStoreCharIDs) {
            characterProtoValues.Add(Json.Factory.CreateString(charID));
        }
        
        // The payload is an object holding a Characters array of ID strings.
        Json.Value jsonData = Json.Factory.CreateObject(new Dictionary<string, Json.Value>{{"Characters", Json.Factory.CreateArray (characterProtoValues)}});
        RalveRen.Instance.GetProfile().SendProfileTransaction("DebugController", "UnlockCharacters", jsonData, jsonValue => { }, null);
        return TransitionStatus.Complete;
    }
    
    public TransitionStatus DebugMaxOutCharacters() {
        Json.Value jsonData = Json.Factory.CreateObject(new Dictionary<string, Json.Value>());
        RalveRen.Instance.GetProfile().SendProfileTransaction("DebugController", "MaxCharacters", jsonData, jsonValue => { }, null);
        return TransitionStatus.Complete;
    }
    
    public TransitionStatus DebugGrantShards() {
        Json.Value jsonData = Json.Factory.CreateObject(new Dictionary<string, Json.Value>());
        // Apart from UnlockCharacters, this is the only debug call whose payload has a field: a
        // fixed amount of 1100.
        jsonData["amount"] = Json.Factory.CreateInt(1100);
        
        RalveRen.Instance.GetProfile().SendProfileTransaction("DebugController", "GiveCharacterShards", jsonData, jsonValue => { }, null);
        return TransitionStatus.Complete;
    }
    
    public TransitionStatus DebugGiveMaterials() {
        Json.Value jsonData = Json.Factory.CreateObject(new Dictionary<string, Json.Value>());
        RalveRen.Instance.GetProfile().SendProfileTransaction("DebugController", "GiveMaterials", jsonData, jsonValue => { }, null);
        return TransitionStatus.Complete;
    }
    
    public TransitionStatus DebugGiveXPItems() {
        Json.Value jsonData = Json.Factory.CreateObject(new Dictionary<string, Json.Value>());
        RalveRen.Instance.GetProfile().SendProfileTransaction("DebugController", "GiveXPItems", jsonData, jsonValue => { }, null);
        return TransitionStatus.Complete;
    }
    
    public TransitionStatus DebugLevelUpSkills() {
        Json.Value jsonData = Json.Factory.CreateObject(new Dictionary<string, Json.Value>());
        RalveRen.Instance.GetProfile().SendProfileTransaction("DebugController", "LevelUpSkills", jsonData, jsonValue => { }, null);
        return TransitionStatus.Complete;
    }

    private System.Collections.IEnumerator CaptureScreenshotAtEndOfFrame() {
        // Waiting for end of frame lets ReadPixels read the finished frame from the screen buffer.
        yield return new UnityEngine.WaitForEndOfFrame();

        int w = UnityEngine.Screen.width;
        int h = UnityEngine.Screen.height;
        if(s_lastScreenshot == null) {
            s_lastScreenshot = new UnityEngine.Texture2D(w, h, UnityEngine.TextureFormat.RGB24, false);
        }
        // The whole screen is copied to the texture origin, and Apply uploads the pixels before
        // the texture is saved.
        s_lastScreenshot.ReadPixels(new UnityEngine.Rect(0, 0, w, h), 0, 0, false);
        s_lastScreenshot.Apply();

        RenderingInstrumentation.SaveTextureToCameraRoll(s_lastScreenshot);
    }

    /// <summary>
    /// Each call advances a cutscene by one step and returns InProgress; Complete means no cutscene
    /// is showing, so callers can gate on it.
    /// </summary>
    protected TransitionStatus SkipCutscene() {
        CutsceneUIController cutsceneController = UnityEngine.Object.FindObjectOfType<CutsceneUIController>();
        if(cutsceneController != null) {
            cutsceneController.OnNextClicked();
            return TransitionStatus.InProgress;
        }
        return TransitionStatus.Complete;
    }

    protected bool TestAndDismissPopup() {
        RalveRen app = RalveRen.Instance;
        // The popup is dismissed through an event rather than directly, and true means only that a
        // popup was showing when checked.
        if(app.GetPopupManager().IsDisplayingPopup) {
            RalveRen.Instance.GetEventManager().TriggerEvent(new ObjectEvent(PopupManager.DISMISS_CURRENT_POPUP_EVENT));
            return true;
        }
        return false;
    }

    protected bool DismissLevelUpScreen() {
        PlayerLevelUpPopupHub popup = UnityEngine.Object.FindObjectOfType<PlayerLevelUpPopupHub>();
        if(popup != null) {
            // OnBack is invoked by name on the popup's GameObject, and returning true tells the
            // caller to retry later.
            popup.SendMessage("OnBack");
            return true;
        }
        return false;
    }
}
