/*
 * Shows a survival-mode tooltip for one character, looked up by the proto id in the tooltip data.
 * Setup stores the tap point and places the tooltip there, clamped only vertically. It then fills
 * the health and shield bars and labels from the character's saved survival status, or shows full
 * health and no shield when there is none. Last, it adds one ability frame per rank-unlocked
 * Basic, Heavy, Super or Epic move, with its current cooldown. Close only runs the callback given
 * to Setup, while Teardown clears the children and destroys the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HealthTooltipHub : TooltipHub
{
    public static readonly string UIKey = "tooltip.health";

    public UILabel nameTitle;
    public UIProgressBar hpBar;
    public UIProgressBar shieldBar;
    public UILabel hpLabel;
    public UILabel shieldLabel;
    public UIGrid abilityGrid;
    public CombatAbilityUIElement abilityFramePrefab;
    
    /// <summary>
    /// Tap coordinates written by Setup and read by RepositionTooltip, so Setup stores them before
    /// calling it.
    /// </summary>
    private float tapX = 0;
    private float tapY = 0;

	private string _characterProto;
    private Action onClose;

    /// <summary>
    /// Health-bar fraction thresholds: below 0.25 uses the low sprite, below 0.5 the medium one,
    /// otherwise the high one.
    /// </summary>
    private static readonly float RedPercentage = 0.25f;
    private static readonly float YellowPercentage = 0.5f;

    public override void Awake()
    {
    }

    public override void Setup(Vector3 tapPosition, TooltipData data, Action onClose)
    {
        this.onClose = onClose;
        tapX = tapPosition.x;
        tapY = tapPosition.y;
        _characterProto = data.characterProtoId;

        var app = RalveRen.Instance;
        var character = app.GetProfile().CharacterManager.GetCharacterByProtoId(_characterProto);

        nameTitle.text = app.GetLocalizationManager().T(character.GetName());

        RepositionTooltip();

        var mgr = app.GetSurvivalModeManager();
        
        // A null status means no survival record for this character, so the else branch shows full
        // health and zero shields.
        var status = mgr.PlayerData.TryGetCharacterStatus(character.ID);

        var maxHealth = character.GetMaxHP(character.Rank, character.Level);
        if (status != null)
        {
            SetHealthBars(status.Health, status.Shields, maxHealth);
        }
        else
        {
            SetHealthBars(maxHealth, 0, maxHealth);
        }

        var unlockedAbilities = FindSelectableMoves(character.moveList, character.Rank);

        for (int i = 0; i < unlockedAbilities.Count; ++i)
        {
            CombatAbilityUIElement uiElement = FrameworkUIHelpers.InstantiateUIPrefab<CombatAbilityUIElement>(abilityFramePrefab.gameObject,
                    abilityGrid, false);
            GameObject uiElementObj = uiElement.gameObject;
            uiElementObj.transform.localScale = new Vector3(0.5f, 0.5f);
            int currentCooldown = 0;

            var currentAbility = unlockedAbilities[i];

            // A cooldown is read only when the status has an entry for the move and the move's
            // base cooldown is positive; otherwise it stays 0.
            if (status != null && ((status.AbilityCooldowns.ContainsKey(currentAbility.Id) && currentAbility.Cooldown > 0)))
            {
                currentCooldown = status.AbilityCooldowns[currentAbility.Id];
            }
            // The flag passed to the frame is true exactly when the current cooldown is zero.
            bool charLocked = currentCooldown == 0;

            uiElement.Setup(unlockedAbilities[i].Icon, currentCooldown, unlockedAbilities[i].Cooldown, i, charLocked);
        }
        // Called once after all frames are added so the grid lays them out together.
        abilityGrid.Reposition();
    }

    /// <summary>
    /// Keeps moveList order, drops moves locked at charRank, and keeps only the Basic, Heavy, Super
    /// and Epic types; an empty list yields an empty result.
    /// </summary>
    public List<MoveModel> FindSelectableMoves(List<MoveModel> moveList, int charRank)
    {
        List<MoveModel> consumableMoves = new List<MoveModel>();

        for (int i = 0; i < moveList.Count; ++i)
        {
            MoveModel move = moveList[i];

            if (move.IsLockedByRank(charRank))
            {
                continue;
            }
            if (move.AbilityType == CombatAbility.AbilityMoveType.Basic
                || move.AbilityType == CombatAbility.AbilityMoveType.Heavy
                || move.AbilityType == CombatAbility.AbilityMoveType.Super
                || move.AbilityType == CombatAbility.AbilityMoveType.Epic)
            {
                consumableMoves.Add(move);
            }
        }
        return consumableMoves;
    }

    private void RepositionTooltip()
    {
        float xPos = tapX;
        float yOffset = 0;
        // Only y is clamped, between the bottom-right and top-left anchors; x follows the tap
        // unchanged and yOffset adds nothing.
        float yPos = Mathf.Clamp(tapY, bottomRightOriginPoint.transform.position.y + yOffset, topLeftOriginPoint.transform.position.y);

        topLevelContainer.transform.position = new Vector3(xPos, yPos, 0);
    }

    public override void Teardown()
    {
        // Children are cleared before the tooltip object itself is destroyed.
        FrameworkHelpers.ClearChildrenUnderRootObject(gameObject.transform, null);
        Destroy(gameObject);
    }

    public override void Close()
    {
        if (onClose != null)
        {
            onClose();
        }
    }

    public void SetHealthBars(float healthAmount, float shieldAmount, float maxHealth)
    {
        if (hpBar != null)
        {
            hpBar.gameObject.SetActive(true);
            // Health is capped at the maximum so the bar never exceeds 1; e.g. 1200 of 1000 gives
            // 1.0, and 300 of 1000 gives 0.3, which picks the medium sprite.
            healthAmount = Mathf.Min(healthAmount, maxHealth);
            hpBar.value = healthAmount / maxHealth;

            UISprite barSprite = hpBar.foregroundWidget.GetComponent<UISprite>();

            if (hpBar.value < RedPercentage)
            {
                barSprite.spriteName = "survival_meter_low";
            }
            else if (hpBar.value < YellowPercentage)
            {
                barSprite.spriteName = "survival_meter_med";
            }
            else
            {
                barSprite.spriteName = "survival_meter_high";
            }
        }
        if (shieldBar != null)
        {
            shieldBar.gameObject.SetActive(true);
            // Shield is measured against max health, not a separate shield maximum, and is capped
            // the same way.
            shieldAmount = Mathf.Min(shieldAmount, maxHealth);
            shieldBar.value = shieldAmount / maxHealth;
        }

        if (hpLabel != null)
        {
            // The label uses the capped health value, so 1200 of 1000 reads as 1000 over 1000 in
            // abbreviated form.
            hpLabel.text = Helpers.GetNumberWithAbbreviation(healthAmount) + "/" +
                           Helpers.GetNumberWithAbbreviation(maxHealth);
        }

        if (shieldLabel != null)
        {
            shieldLabel.text = Helpers.GetNumberWithAbbreviation(shieldAmount) + "/" +
                               Helpers.GetNumberWithAbbreviation(maxHealth);
        }
    }
}
