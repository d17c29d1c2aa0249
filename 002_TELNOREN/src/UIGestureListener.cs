using UnityEngine;

/// <summary>
/// Reads one- and two-finger gestures over an area: Drag is how far one finger moved this frame
/// (pixels), Pinch how much the distance between two fingers changed this frame; Active while a
/// finger is down.
/// </summary>
public class UIGestureListener : MonoBehaviour
{
	public bool Active { get; private set; }
	public Vector2 Drag { get; private set; }
	public float Pinch { get; private set; }

	private Vector2 _lastPosition;
	private float _lastDistance;
	private int _lastCount;

	void Update()
	{
		Drag = Vector2.zero;
		Pinch = 0f;

		int count = Input.touchCount;
		if (count >= 2)
		{
			float distance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
			if (_lastCount >= 2)
			{
				Pinch = distance - _lastDistance;
			}
			_lastDistance = distance;
		}
		else if (count == 1 || Input.GetMouseButton(0))
		{
			Vector2 position = count == 1 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
			if (Active && _lastCount < 2)
			{
				Drag = position - _lastPosition;
			}
			_lastPosition = position;
		}

		Active = count > 0 || Input.GetMouseButton(0);
		_lastCount = Active ? Mathf.Max(1, count) : 0;
	}
}
