/*
 * Sets up a three-slot affinity wheel for one damage type. One slot gets its selected sprite (base
 * name plus SelectedNameAddon) and the highlighted arrow at full alpha. Another slot is dimmed to
 * AffinityNotSelectedAlpha, and the remaining slot stays at full alpha with a normal arrow.
 */
using UnityEngine;

public class AffinityWheelHub : MonoBehaviour
{
    /// <summary>
    /// Affinities, AffinityNames and AffinityArrows are indexed 0 to 2 together, so each must hold
    /// at least three entries.
    /// </summary>
    public UISprite[] Affinities;
    public string[] AffinityNames;
    public UISprite[] AffinityArrows;
    public string AffinityArrowHighlightName;
    public string AffinityArrowNormalName;
    public string SelectedNameAddon;

    public float AffinityArrowNotSelectedAlpha = 1f;
    public float AffinityNotSelectedAlpha = .5f;

    public void SetupDamageType(BattleManager.DamageType damageType)
    {
        // Each listed case writes all six sprites, so a call replaces whatever the previous call
        // set; a value matching no case leaves the wheel untouched.
        switch (damageType)
        {
            // DamageTypeA selects slot 1, dims slot 0 and leaves slot 2 at full alpha.
            case BattleManager.DamageType.DamageTypeA:
                {
                    Affinities[0].spriteName = AffinityNames[0];
                    Affinities[0].alpha = AffinityNotSelectedAlpha;
                    AffinityArrows[0].spriteName = AffinityArrowNormalName;
                    AffinityArrows[0].alpha = AffinityArrowNotSelectedAlpha;
                    Affinities[1].spriteName = AffinityNames[1] + SelectedNameAddon;
                    Affinities[1].alpha = 1f;
                    AffinityArrows[1].spriteName = AffinityArrowHighlightName;
                    AffinityArrows[1].alpha = 1f;
                    Affinities[2].spriteName = AffinityNames[2];
                    Affinities[2].alpha = 1f;
                    AffinityArrows[2].spriteName = AffinityArrowNormalName;
                    AffinityArrows[2].alpha = AffinityArrowNotSelectedAlpha;
                }
                break;
            // DamageTypeB selects slot 0, dims slot 2 and leaves slot 1 at full alpha.
            case BattleManager.DamageType.DamageTypeB:
                {
                    Affinities[0].spriteName = AffinityNames[0] + SelectedNameAddon;
                    Affinities[0].alpha = 1f;
                    AffinityArrows[0].spriteName = AffinityArrowHighlightName;
                    AffinityArrows[0].alpha = 1f;
                    Affinities[1].spriteName = AffinityNames[1];
                    Affinities[1].alpha = 1f;
                    AffinityArrows[1].spriteName = AffinityArrowNormalName;
                    AffinityArrows[1].alpha = AffinityArrowNotSelectedAlpha;
                    Affinities[2].spriteName = AffinityNames[2];
                    Affinities[2].alpha = AffinityNotSelectedAlpha;
                    AffinityArrows[2].spriteName = AffinityArrowNormalName;
                    AffinityArrows[2].alpha = AffinityArrowNotSelectedAlpha;
                }
                break;
            // DamageTypeC selects slot 2 and dims slot 1; its unselected arrows use a fixed 0.25
            // alpha instead of AffinityArrowNotSelectedAlpha.
            case BattleManager.DamageType.DamageTypeC:
                {
                    Affinities[0].spriteName = AffinityNames[0];
                    Affinities[0].alpha = 1f;
                    AffinityArrows[0].spriteName = AffinityArrowNormalName;
                    AffinityArrows[0].alpha = .25f;
                    Affinities[1].spriteName = AffinityNames[1];
                    Affinities[1].alpha = AffinityNotSelectedAlpha;
                    AffinityArrows[1].spriteName = AffinityArrowNormalName;
                    AffinityArrows[1].alpha = .25f;
                    Affinities[2].spriteName = AffinityNames[2] + SelectedNameAddon;
                    Affinities[2].alpha = 1f;
                    AffinityArrows[2].spriteName = AffinityArrowHighlightName;
                    AffinityArrows[2].alpha = 1f;
                }
                break;
            default:
                break;
        }
    }
}
