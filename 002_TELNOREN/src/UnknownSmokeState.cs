/*
 * Adds nothing beyond a constructor that passes the smoke tool on.
 */
using UnityEngine;

public class UnknownSmokeState : ISmokeToolState
{
  public UnknownSmokeState(SmokeTool smokeTool) : base(smokeTool)
  {

  }
}
