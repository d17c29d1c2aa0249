/*
 * Unity component that carries a DynamicAnimationManifest reference on its GameObject.
 */
using UnityEngine;

public class DynamicAnimationComponent : MonoBehaviour
{
    public DynamicAnimationManifest manifest;
}
