using UnityEngine;

/// <summary>
/// Used to load different performer to be used for serivicing client visualization requests.
/// TacticlPerfomer is the actual visualization performer.
/// </summary>
public static class PerformerFactory
{
    /// <summary>
    /// Loads the base prefab from Resources and places a copy at the origin. The given name is put
    /// in front of the copy's name, so "Hero" gives "Hero_" plus the instance name.
    /// </summary>
    public static TacticalPerformer CreateTacticalPerformer(string name)
        {
            GameObject baseTacticalPerformer = Resources.Load(Files.baseTacticalPerformerPrefab, 
                                                              typeof(GameObject)) as GameObject;
            GameObject performerObj = Object.Instantiate(baseTacticalPerformer,
                                                         Vector3.zero,
                                                         Quaternion.identity);

            TacticalPerformer tacticalPerformer = performerObj.GetComponent<TacticalPerformer>();
            performerObj.name = name + "_" + performerObj.name;
            return tacticalPerformer;
        }
}
