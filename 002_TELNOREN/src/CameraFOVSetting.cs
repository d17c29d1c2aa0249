/*
 * A component that holds a field-of-view value, 66 by default.
 */
using UnityEngine;

public class CameraFOVSetting:MonoBehaviour {

    public int FOV = 66;
}
