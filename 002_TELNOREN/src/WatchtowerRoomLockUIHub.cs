/*
 * Shows a room's lock icon from a bool parameter. A locked room shows LockSpriteName; an unlocked
 * room shows ReadyToUnlockSpriteName and, when a VFX name is set, requests that effect. Once the
 * effect loads, it is parented to the image and sorted behind it.
 */
using UnityEngine;

/// <summary>
/// Shows a room's lock icon.
/// </summary>
public class WatchtowerRoomLockUIHub : UIElement
{
    public static readonly string UIKey = "watchtower.lock";
    public UISprite Image;
    public string LockSpriteName;
    public string ReadyToUnlockSpriteName;
    public string ReadyToUnlockVFXName;

    // Called when the UIElement gets visibly activated.
    protected override void OnEnter(int direction, object param)
    {
        // param must be a boxed bool, since the unboxing cast fails for any other value.
        bool isLocked = (bool)param;

        // Raises the depth of this object's widgets by 145.
        NGUITools.AdjustDepth(this.gameObject, 145);
        Image.spriteName = isLocked ? LockSpriteName : ReadyToUnlockSpriteName;

        if (!isLocked && !string.IsNullOrEmpty(ReadyToUnlockVFXName))
        {
            RalveRen.Instance.GetVFXManager().CreateEffect<VFXBase>(ReadyToUnlockVFXName, OnLockVFXLoaded, null);
        }
    }

    private void OnLockVFXLoaded(VFXBase v, object param)
    {
        // The effect loads through a callback, so the image and the effect are checked before use.
        if (Image != null && v != null)
        {
            Helpers.MoveVFXToUI(v);
            v.SetAttactmentPoints(null, null);
            v.StartEffect(Vector3.zero, Vector3.zero);
            v.transform.parent = Image.transform;
            v.transform.position = Image.transform.position;
            UIParticleSorter uiParticleSorter = v.GetComponent<UIParticleSorter>();
            if (uiParticleSorter == null)
            {
                uiParticleSorter = v.gameObject.AddComponent<UIParticleSorter>();
            }

            // Continuous sorting keeps the particles behind the image.
            uiParticleSorter.continuous = true;
            uiParticleSorter.targetToSortOn = Image;
            uiParticleSorter.position = UIParticleSorter.Position.Behind;
            v.fadeOutWhenDead = true;
        }
    }
}
