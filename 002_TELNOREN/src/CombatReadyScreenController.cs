/*
 * Battle ready screen element that exposes its UI key; Start does nothing and OnDestroy only calls
 * the base cleanup.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Legacy code, opened a loosing battle. To be fixed.")]
public class CombatReadyScreenController : UIElement
{
    public static readonly string UIKey = "battle.ready";

    public void Start() {

    }

    protected override void OnDestroy() {
        base.OnDestroy();
    }
}
