using System.Collections.Generic;

/// <summary>
/// Heroes screen state: opens the profile of an owned hero, a random one or the one with a given
/// prototype ID.
/// </summary>
public class YearbookSmokeState : ISmokeToolState {

    public YearbookSmokeState(SmokeTool smokeTool) : base(smokeTool) {
    }

    public override TransitionStatus GoToHeroProfile() {
        List<CharacterInstance> characters = RalveRen.Instance.GetProfile().CharacterManager.OwnedCharacters;
        if(characters.Count == 0) {
            return TransitionStatus.Failed;
        }

        CharacterInstance character = characters[UnityEngine.Random.Range(0, characters.Count)];
        return ShowHeroProfile(character);
    }

    /// <summary>
    /// Fails when no owned hero has that prototype ID.
    /// </summary>
    public override TransitionStatus GoToHeroProfileForId(string characterId) {
        List<CharacterInstance> characters = RalveRen.Instance.GetProfile().CharacterManager.OwnedCharacters;
        for(int i = 0; i < characters.Count; ++i) {
            if(characters[i].ProtoID == characterId) {
                return ShowHeroProfile(characters[i]);
            }
        }
        return TransitionStatus.Failed;
    }

    private TransitionStatus ShowHeroProfile(CharacterInstance character) {
        // A popup would cover the profile, so it is dismissed and the call repeated.
        if(TestAndDismissPopup()) {
            return TransitionStatus.InProgress;
        }

        UIHeroProfileHub.Show(character.ID);
        _smokeTool.SetState(_smokeTool.State<HeroProfileSmokeState>());
        return TransitionStatus.Complete;
    }
}
