/*
 * Holds a combatant's lights, where the first array entry is treated as the main light.
 */
using UnityEngine;

public class CombatantLighting : MonoBehaviour
{
  public Light[] lights;

  public Light MainLight
  {
    get { return lights[MainLightIndex]; }
  }

  private const int MainLightIndex = 0;
}
