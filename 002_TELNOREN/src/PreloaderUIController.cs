/*
 * Only exposes the UI key string for this preload screen.
 */
using UnityEngine;

public class PreloaderUIController : MonoBehaviour
{
    public static readonly string UIKey = "watchtower.preload";
}
