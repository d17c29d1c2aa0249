/*
 * Drives a strategic battle HUD by writing universe points, hero points and acquired resources
 * into labels and progress bars. OnEnter calls each handler with zero, so the HUD starts from a
 * reset state before any later values arrive.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Legacy code, opened a loosing battle. To be fixed.")]
public class BattleHUDStrategicController : UIElement, BattleResultDataObserver
{
    public static readonly string UIKey = "battle.hud.strategic";

    public UILabel universeNameLabel;

    public UILabel universePointsLabel;

    public UIProgressBar universePointsBar;

    public UILabel heroPointsLabel;

    public UILabel resourcesStolenLabel;

    public UIProgressBar resourcesStolenBar;


    /// <summary>
    /// Resets every display to zero on entry, so values set earlier are not left on screen.
    /// </summary>
    protected override void OnEnter(int direction, object param)
    {
        OnUniversePointChanged(0);
        OnHeroPointsChanged(0);
        OnResourcesAcquiredChanged(0L);
    }

    protected override void OnExit(int direction)
    {
    }

    public void OnUniversePointChanged(int universe)
    {
        // Dividing by 1.0 keeps the raw value, so 42 points shows as "42.00%" and sets the bar
        // value to 0.42.
        var percent = (float)universe / 1.0f;
        universePointsLabel.text = String.Format("{0:f2}", percent) + "%";
        universePointsBar.value = percent / 100.0f;
    }

    public void OnHeroPointsChanged(int points)
    {
        // Formats with the shared number format and the current localization culture, so
        // separators follow the active language.
        heroPointsLabel.text = points.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
    }

    public void OnResourcesAcquiredChanged(long resources)
    {
        // Uses the same format and culture as the hero points label, so both counters read alike.
        resourcesStolenLabel.text = resources.ToString(Files.StandardNumberFormat, LocalizationManager.currentCulture);
        var percent = 1.0f;
        resourcesStolenBar.value = percent;
    }
}
