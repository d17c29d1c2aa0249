using UnityEngine;
using System;

public class TacticalEncounterLayout : MonoBehaviour
{
  [Serializable]
  public class TacticalEncounterNode
  {
    public int teamIndex;
    public Transform transform;
    public TacticalPerformerSpawner spawner;
    public TacticalPerformerUI spawnerUI;
  }

  [Serializable]
  public class TacticalEncounterCameraNode
  {
    public TacticalCameraNode cameraNode;
    public AspectRatio.Ratio aspectRatio;
    public bool isDefault;
  }

  public Transform introCameraPosition; //!< This is for the intro sequence. It is the position that is used to look at the battle.

  public float introCameraDuration; //!< This is for the intro sequence. It is the how long to conduct the camera move

  public float introCameraFoV; //!< This is for the intro sequence. It is the FOV during the camera shot

  public AnimationCurve IntroPositionTweenCurve;
  public AnimationCurve IntroRotationTweenCurve;
  public AnimationCurve IntroFOVTweenCurve;

  public TacticalEncounterCameraNode[] tacticalCameraNodes;

  public TacticalEncounterNode[] tacticalNodes;
  
  public GameObject[] ExclusiveProps; //!< Pieces of the layout that should turn off outside of TE mode -- We unfortunately can't act on a static partition to turn off and on, so no promises about correct opto flags!
  public GameObject[] DisabledProps; //!> Pieces of the layout that should turn off IN TE mode -- We unfortunately can't act on a static partition to turn off and on, so no promises about correct opto flags!

  public string Name
  {
    get { return gameObject.name; }
  }

  public int NumEncounterNodes
  {
    get { return tacticalNodes.Length; }
  }

  public bool IsEnabled
  {
    get { return gameObject.activeSelf; }
    set
    {
      gameObject.SetActive(value);
      // Hiding the layout hides the exclusive props and re-enables the disabled props.
      if (value)
      {
        SetListVisibility(ExclusiveProps, true);
        SetListVisibility(DisabledProps, false);
      }
      else
      {
        SetListVisibility(ExclusiveProps, false);
        SetListVisibility(DisabledProps, true);
      }
    }
  }

  private void SetListVisibility(GameObject[] list, bool visible)
  {
    if (list == null)
    {
      return;
    }

    for (int i = 0; i < list.Length; i++)
    {
      GameObject gObj = list[i];
      if(gObj != null)
        gObj.SetActive(visible);
    }
  }

  /// <summary>
  /// Turns the index within a team into an index into tacticalNodes, counting only that team's
  /// nodes in array order. Returns -1 if there is no match.
  /// </summary>
  public int GetNodeIndexByTeamAndIndex(int teamIndex, int index)
  {
    int j = 0;
    for (int i = 0, count = tacticalNodes.Length; i < count; ++i)
    {
      TacticalEncounterNode node = tacticalNodes[i];
      if (teamIndex == node.teamIndex)
      {
        if (j == index)
        {
          return i;
        }
        j++;
      }
    }
    return -1;
  }

  public Vector3 GetTeamCenter(int teamIndex)
  {
    int count = 0;

    Vector3 sum = Vector3.zero;
    for (int i = 0, size = tacticalNodes.Length; i < size; ++i)
    {
      TacticalEncounterNode node = tacticalNodes[i];
      if (node != null && node.transform != null && node.teamIndex == teamIndex)
      {
        sum += node.transform.position;
        count++;
      }
    }

    // With no matching nodes, the result is the zero vector rather than a division by zero.
    if (count > 0)
    {
      sum = sum / count;
    }

    return sum;
  }

  public TacticalPerformerSpawner GetNodeSpawner(int index)
  {
    return tacticalNodes[index].spawner;
  }

  /// <summary>
  /// Get the TacticalEncounterNode that contains a spawner with a given combatantID
  /// </summary>
  /// <param name="combatantID">CombatantID to look for</param>
  /// <param name="node">The TacticalEncounterNode with that combnatID</param>
  /// <returns> if the combatant was found </returns>
  public bool TryGetNodeForCombatantID(string combatantID, out TacticalEncounterNode node)
  {
    node = null;
    bool bReturn = false;
    for(int i = 0, iMax = tacticalNodes.Length; i < iMax; ++i)
    {
      TacticalEncounterNode nNode = tacticalNodes[i];
      // Every node must have a spawner here; only the first node with a matching ID is returned.
      if (nNode.spawner.CombatantID == combatantID)
      {
        node = nNode;
        bReturn = true;
        break;
      }
    }
    return bReturn;
  }

  public Vector3 GetNodePosition(int index)
  {
    return tacticalNodes[index].transform.position;
  }

  public int GetNodeTeamIndex(int index)
  {
    return tacticalNodes[index].teamIndex;
  }

  public Vector3 GetBattleCenter()
  {
    int count = 0;

    Vector3 sum = Vector3.zero;
    for (int i = 0, size = tacticalNodes.Length; i < size; ++i)
    {
      TacticalEncounterNode node = tacticalNodes[i];
      if (node != null && node.transform != null)
      {
        sum += node.transform.position;
        count++;
      }
    }

    if (count > 0)
    {
      sum = sum / count;
    }

    return sum;
  }

  public Vector3 GetTeamFacing(int teamIndex)
  {
    if (tacticalNodes == null || tacticalNodes.Length == 0)
    {
      return Vector3.zero;
    }

    Vector3 own = GetTeamCenter(teamIndex);
    // This assumes exactly two teams, 0 and 1. With equal centers the normalized vector is zero.
    Vector3 teamOther = GetTeamCenter((teamIndex + 1) % 2);
    Vector3 returnVec = (teamOther - own).normalized;

    return returnVec;
  }

  public Vector3 GetAttackPoint(int sourceNodeIndex, int targetNodeIndex, float distanceFromTarget)
  {
    if (tacticalNodes == null || tacticalNodes.Length == 0)
    {
      return Vector3.zero;
    }

    Vector3 sourceCenter = tacticalNodes[sourceNodeIndex].transform.position;
    Vector3 targetCenter = tacticalNodes[targetNodeIndex].transform.position;

    // The point lies on the line from the target toward the source, at the given distance from the
    // target.
    Vector3 vectorToSource = (sourceCenter - targetCenter).normalized;
    Vector3 returnVec = targetCenter + vectorToSource * distanceFromTarget;

    return returnVec;
  }

  public TacticalCameraNode GetCameraNode()
  {
    AspectRatio.Ratio currentAr = AspectRatio.GetAspectRatio();
    int defaultCamIndex = -1;
    int retIndex = -1;

    // Loop through and find the appropriate camera node for the aspect ratio
    for (int i = 0, size = tacticalCameraNodes.Length; i < size; ++i)
    {
      TacticalEncounterCameraNode currNode = tacticalCameraNodes[i];
      if (currNode.isDefault)
      {
        defaultCamIndex = i; // Save off the index of the default camera node in case there's no match for this AR
      }

      // An exact aspect-ratio match wins and stops the search. The default used is the last one
      // seen before the match or before the end.
      if (currNode.aspectRatio == currentAr)
      {
        retIndex = i;
        break;
      }
    }

    // If there was no match for this aspect ratio, use the default
    if (retIndex < 0)
    {
      // If there is no match and no default, the index stays -1 and the lookup below throws.
      retIndex = defaultCamIndex;
    }

    // Return the camera node for this aspect ratio
    return tacticalCameraNodes[retIndex].cameraNode;
  }

  public TacticalPerformerUI GetNodeSpawnerUI(int index)
  {
    // Only the upper bound is checked, so a negative index still throws.
    if (tacticalNodes != null && tacticalNodes.Length > index)
      return tacticalNodes[index].spawnerUI;

    return null;
  }

  public override string ToString()
  {
    return string.Format("[TacticalEncounterLayout: Name={0}, NumEncounterNodes={1}, IsEnabled={2}]", Name, NumEncounterNodes, IsEnabled);
  }
}
