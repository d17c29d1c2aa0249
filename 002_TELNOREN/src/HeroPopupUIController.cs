/*
 * Shows a hero's stat popup: it fills four stat rows (strength, agility, stamina, max HP) and the
 * name labels from a CharacterInstance, places a fresh hero tile in the image container, and
 * tweens the panel in from small and faint. HideDetails deactivates the panel two frames later
 * through a coroutine.
 */
using System.Collections;
using UnityEngine;

public class HeroPopupUIController : MonoBehaviour
{
    [System.Serializable]
    public class StatPair
    {
        public UILabel  statLabel;
        public UILabel  statValue;
    }

    public UILabel              characterNameLabel;
    public UILabel              characterSubnameLabel;
    public UIWidget             characterImageContainer;
    public UIPanel              MainPanel;
    public UIWidget[]           dividers;
    /// <summary>
    /// Setup writes indices 0 to 3, so at least four pairs must be assigned.
    /// </summary>
    public StatPair[]           labelPairs;

    private string              _characterId;

    public void Setup(CharacterInstance c)
    {
        LocalizationManager loc = RalveRen.Instance.GetLocalizationManager();

        MainPanel.gameObject.SetActive(true);

        //------------------------
        //P1
        labelPairs[0].statLabel.text    = loc.T("tf_stats_strength");
        labelPairs[0].statValue.text    = c.GetStat(HeroStat.Strength).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        //------------------------
        //P2
        labelPairs[1].statLabel.text    = loc.T("tf_stats_agility");
        labelPairs[1].statValue.text    = c.GetStat(HeroStat.Agility).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        //------------------------
        //P3
        labelPairs[2].statLabel.text    = loc.T("tf_stats_stamina");
        labelPairs[2].statValue.text    = c.GetStat(HeroStat.Stamina).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
                    
        //------------------------
        //P4
        labelPairs[3].statLabel.text    = loc.T("tf_stats_hitpoints");
        // Max HP is computed from the character's current rank and level.
        labelPairs[3].statValue.text    = c.GetMaxHP(c.GetRank(), c.Level).ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);

        characterNameLabel.text         = loc.T(c.GetPrototype().name);
        characterSubnameLabel.text      = loc.T(c.GetPrototype().subname);

        GameObject characterIconPrefab  = Resources.Load(Files.heroPrefab_95) as GameObject;

        // Old children are cleared first so repeated Setup calls leave only one hero tile.
        FrameworkHelpers.ClearChildrenUnderRootObject(characterImageContainer.transform);

        if (characterIconPrefab != null)
        {
            HeroPickerItemController picker = FrameworkUIHelpers.InstantiateUIPrefab<HeroPickerItemController>(characterIconPrefab, characterImageContainer);
            // Passes only the prototype, so the tile resolves the player's instance itself.
            picker.Setup(characterImageContainer.gameObject, c.GetPrototype());

            int currentDepth = FrameworkUIHelpers.GetWidgetDepth(transform);
            // Shifts the tile's widget depths into the range from one above this popup's depth up
            // to 1000 above it.
            UILayer.OffsetDepth(picker.gameObject, currentDepth + 1, currentDepth + 1000);
        }
        
        // Starts at 0.1 scale and 0.1 alpha, then tweens to full scale in 0.14 seconds and full
        // alpha in 0.18 seconds.
        MainPanel.transform.localScale  = new Vector3(0.1f, 0.1f, 0.1f);
        MainPanel.alpha                 = 0.1f;

        TweenScale.Begin(MainPanel.gameObject, 0.14f, new Vector3(1.0f, 1.0f, 1.0f));
        TweenAlpha.Begin(MainPanel.gameObject, 0.18f, 1.0f);
    }
        
    /// <summary>
    /// Waits two frames before deactivating the panel.
    /// </summary>
    private IEnumerator CloseDisplay()
    {
        yield return null; // we resolve the 0 alpha in the following frame
        yield return null; // we resolve the 0 alpha in the following frame
        MainPanel.gameObject.SetActive(false);
    }

    //------------------------------------------------------------
    public void HideDetails()
    {
        StartCoroutine(CloseDisplay());
    }
}
