/*
 * Turns all child renderers on or off depending on whether the camera lies within a distance band.
 * The comparison uses squared distances, so no square root is needed. The squared limits are
 * recomputed only when the public limits change.
 */
using UnityEngine;

public class DistanceCulling : MonoBehaviour
{
	public Camera Camera;
	public float DistanceMin;
	public float DistanceMax = 1f;

	private Renderer[] _renderers;
	private Transform _me;
	private Transform _cam;

	/// <summary>
	/// The limits last seen, stored as x for min and y for max. They are used to spot changes made
	/// in the inspector.
	/// </summary>
	private Vector2 _lastDistancesSet = Vector2.zero;
	private Vector2 _distanceSquared = Vector2.zero;

	private bool _shouldBeVisible = true;

	void Start()
	{
		// Renderers are gathered only once, at Start. Renderers added as children later are not
		// affected.
		_renderers = gameObject.GetComponentsInChildren<Renderer>();
		_me = gameObject.transform;
	}

	void Update()
	{
		if (Camera != null)
		{
			if (_cam == null)
			{
				_cam = Camera.transform;
			}

			if (!Mathf.Approximately(DistanceMin, _lastDistancesSet.x))
			{
				_lastDistancesSet.x = DistanceMin;
				_distanceSquared.x = DistanceMin * DistanceMin;
			}

			if (!Mathf.Approximately(DistanceMax, _lastDistancesSet.y))
			{
				_lastDistancesSet.y = DistanceMax;
				_distanceSquared.y = DistanceMax * DistanceMax;
			}

			// A squared distance. For example, with Min 2 and Max 10 the object is visible when
			// this value lies between 4 and 100.
			float distance = (_cam.position - _me.position).sqrMagnitude;

			bool shouldBeVisible = (distance <= _distanceSquared.y) && (distance >= _distanceSquared.x);

			// Renderers are switched only when visibility changes. All of them start out treated
			// as visible.
			if (shouldBeVisible != _shouldBeVisible)
			{
				_shouldBeVisible = shouldBeVisible;

				for (int i = 0; i < _renderers.Length; i++)
				{
					Renderer cur = _renderers[i];
					if (cur != null)
					{
						cur.enabled = _shouldBeVisible;
					}
				}
			}
		}
		else
		{
			// Clears the cached transform, so a Camera assigned later has its transform picked up
			// again.
			_cam = null;
		}
	}
}
