/*
 * Places a 3D model's health bar node at a local offset chosen by the current screen aspect ratio,
 * taken from an inspector-configured list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Easier handling of the Tactical Performer's UI
/// </summary>
public class TacticalPerformerUI : MonoBehaviour
{
    [System.Serializable]
    public class TacticalPerformerUIHealthBar
    {
        public AspectRatio.Ratio aspectRatio;
        /// <summary>
        /// Entries added without editing default to 2.8 up.
        /// </summary>
        public Vector3 healthBarPosition = new Vector3(0f, 2.8f, 0f);
    }

    public List<TacticalPerformerUIHealthBar> HealthBarPositionBasedOnAspectRation = new List<TacticalPerformerUIHealthBar>();

    //To Call when instantiating the tactical performer in battle
    public void UpdateHealthBar(Transform model3D)
    {
        AspectRatio.Ratio currentScreenRatio = AspectRatio.GetAspectRatio();

        // Find returns the first match, so with duplicate entries for one ratio only the earliest
        // applies; with no match, the 16:9 entry is tried.
        TacticalPerformerUIHealthBar healthbarInfo = HealthBarPositionBasedOnAspectRation.Find(t => (t.aspectRatio == currentScreenRatio));

        if (healthbarInfo == null)
        {
            LoggingManager.LogWarning("TacticalPerformerUI: No information to offset with this aspect ratio fall back to 16x9");

            healthbarInfo = HealthBarPositionBasedOnAspectRation.Find(t => (t.aspectRatio == AspectRatio.Ratio.r_16_9));

            if (healthbarInfo == null)
            {
                LoggingManager.LogWarning("TacticalPerformerUI: No information to offset with this aspect ratio for 16x9");
                // Without a 16:9 entry, the node keeps its current position.
                return; //just leave it as it was
            }
        }

        // Only a direct child named "EnemyHealthBarNode" is found; if it is missing, nothing
        // moves.
        Transform healthbarTransform = model3D.FindChild("EnemyHealthBarNode");

        if (healthbarTransform != null)
        {
            healthbarTransform.localPosition = healthbarInfo.healthBarPosition;
        }
    }
}
