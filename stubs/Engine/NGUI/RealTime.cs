// Stand-in for the NGUI plug-in: RealTime, the frame time that runs on while the game's time scale is zero.
using UnityEngine;

public class RealTime : MonoBehaviour
{
	public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
