// Stand-in for the NGUI plug-in: UIDrawCall, a batch of widgets drawn together (nothing is drawn by the stand-in).
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public int widgetCount;
	public int renderQueue;
	public Shader shader;
}
