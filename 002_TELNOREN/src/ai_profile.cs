/*
 * Plain data carriers: a per-ability-slot enable mask and an AI selection result.
 */
using UnityEngine;

public struct AIProfileMask {
  public bool basic;
  public bool heavy;
  public bool super;
  public bool epic;
  public bool[] special;
}

public struct AIProfileResultData {
  public bool optimal;
  public CombatAbility.AbilityMoveType moveType;
}
