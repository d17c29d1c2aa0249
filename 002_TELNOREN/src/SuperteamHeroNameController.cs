/*
 * Shows one superteam slot: the hero's name, damage type, rank-style name plate and power and stat
 * figures, or an empty look when no hero is set. SetCharacter redraws the slot, wires the drag
 * source to the caller's click and tap-and-hold callbacks, and binds a floating UI element to a
 * point above the slot's position in the watchtower room. CleanUpFloaters releases that binding,
 * both before each rebind and when the object is destroyed.
 */
using UnityEngine;

public class SuperteamHeroNameController : MonoBehaviour
{
    public UILabel heroNameLabel;

    public UISprite damageTypeSprite;

    public Color emptyColor;

    public Color filledColor;

    public UIWidget dragTarget;

    public UIWidget emptyStatsContainer;

    public UIWidget filledStatsContainer;

    public UISprite Shadow;

    public UILabel statsScoreLabel;

    public UILabel statsStrengthLabel;

    public UILabel statsAgilityLabel;

    public UILabel statsStaminaLabel;

    public float DragHeight = 1.15f;

    private string _characterID = string.Empty;

    private int _floaterId = -1;

    private SuperteamDragDropSource _dragSource;

    private FloatersUIController _floatersUI;

    private GameObject _floaterPoint;

    public string CharacterID
    {
        get
        {
            return _characterID;
        }
    }

    /// <summary>
    /// An empty or null characterID selects the empty look and keeps the name key "tf_empty_caps".
    /// Otherwise the character comes from the profile being inspected in the hero library. The name
    /// is localized last, so both cases share one assignment.
    /// </summary>
    public void SetCharacter(GameObject pickerPrefab, string characterID, int slot, System.Action<string> onClicked, System.Action<string> onTapAndHold)
    {
        RalveRen ralveRen = RalveRen.Instance;
        _characterID = characterID;
        string myth = "tf_empty_caps";
        if (string.IsNullOrEmpty(_characterID))
        {
            damageTypeSprite.enabled = false;
            heroNameLabel.color = emptyColor;
            emptyStatsContainer.gameObject.SetActive(true);
            filledStatsContainer.gameObject.SetActive(false);
            statsScoreLabel.gameObject.SetActive(false);
            Shadow.gameObject.SetActive(false);
        }
        else
        {
            damageTypeSprite.enabled = true;
            heroNameLabel.color = filledColor;
            IProfile currentProfileInspecting = ralveRen.GetHeroLibraryUIController().CurrentProfileInspecting;
            CharacterInstance characterById = currentProfileInspecting.CharacterManager.GetCharacterById(_characterID);
            myth = characterById.GetPrototype().name;
            // Ascended heroes get the legendary name plate and all others the heroic one.
            Shadow.spriteName = (characterById.IsAscended(ralveRen.GetGlobalConfig()) ? "hero_name_legendary" : "hero_name_heroic");
            Shadow.gameObject.SetActive(true);
            damageTypeSprite.spriteName = UIAnimationUtils.DamageTypeToSprite[characterById.GetDamageType()];
            emptyStatsContainer.gameObject.SetActive(false);
            filledStatsContainer.gameObject.SetActive(true);
            statsScoreLabel.gameObject.SetActive(true);
            statsScoreLabel.text = characterById.GetPower().ToString();
            statsStrengthLabel.text = characterById.GetStatAsInt(HeroStat.Strength).ToString();
            statsAgilityLabel.text = characterById.GetStatAsInt(HeroStat.Agility).ToString();
            statsStaminaLabel.text = characterById.GetStatAsInt(HeroStat.Stamina).ToString();
        }
        _dragSource = dragTarget.GetComponentInChildren<SuperteamDragDropSource>();
        // The callbacks ignore their string argument and pass on the characterID captured here,
        // and they do nothing when the slot is empty.
        _dragSource.Setup(characterID, delegate (string s)
        {
            if (!string.IsNullOrEmpty(characterID))
            {
                onClicked(characterID);
            }
        }, delegate (string s)
        {
            if (!string.IsNullOrEmpty(characterID))
            {
                onTapAndHold(characterID);
            }
        });
        // Clears any earlier binding first, which resets _floaterId to -1 so the block below binds
        // again for the new character.
        CleanUpFloaters();
        if (_floaterId < 0)
        {
            _floatersUI = Object.FindObjectOfType<FloatersUIController>();
            // With no FloatersUIController in the scene, no floater is bound and _floaterId stays
            // -1.
            if (_floatersUI != null)
            {
                _floaterPoint = new GameObject();
                _floaterPoint.name = "Floater Target";
                WatchtowerState watchtowerState = ralveRen.GetGameStateManager().GetCurrentState() as WatchtowerState;
                SuperteamWatchtowerRoom superteamWatchtowerRoom = watchtowerState.GetRoom(SuperteamWatchtowerRoom.RoomName) as SuperteamWatchtowerRoom;
                GameObject slotObject = superteamWatchtowerRoom.ActivePositions.GetPosition(slot).gameObject;
                _floaterPoint.transform.parent = slotObject.transform;
                _floaterPoint.transform.localScale = Vector3.one;
                // Places the anchor DragHeight units above the slot in its local space, 1.15 by
                // default.
                _floaterPoint.transform.localPosition = DragHeight * Vector3.up;
                _floatersUI.BindFloaterToObject(_floaterPoint.transform, dragTarget.gameObject, 4, out _floaterId, false);
            }
        }
        heroNameLabel.text = ralveRen.GetLocalizationManager().T(myth);
    }

    /// <summary>
    /// Unbinds the floater and destroys the drag source's GameObject along with this controller.
    /// </summary>
    private void OnDestroy()
    {
        CleanUpFloaters();
        if (_dragSource != null)
        {
            Object.Destroy(_dragSource.gameObject);
        }
    }

    /// <summary>
    /// Runs only when a floater is bound. It unbinds it, destroys the anchor object and marks the
    /// slot unbound with -1.
    /// </summary>
    private void CleanUpFloaters()
    {
        if (_floatersUI != null && _floaterId >= 0)
        {
            _floatersUI.UnbindFloater(_floaterId);
            Object.Destroy(_floaterPoint);
            _floaterId = -1;
        }
    }
}
