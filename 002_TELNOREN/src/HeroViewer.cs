/*
 * Turns a target object about its vertical axis as the user drags. Once a drag ends and
 * rotateBackTimeout seconds pass, it eases the object back to a zero angle. A drag moves the goal
 * angle, and each update moves the shown angle part of the way toward it. SetTarget resets the
 * angles and fires onLoaded.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroViewer : UIWidget
{
	public float rotationSpeed = 1f;
	public float rotateBackTimeout = 2f;
	public float inputRotationScale = 1f;

    public List<EventDelegate> onLoaded;


    float _rot = 0f;
	float _rotTimer = 0f;
	float _toRot = 0f;
	GameObject _object;

	public GameObject TargetObject { get { return _object; } }

    void Reset()
	{
		_rot = 0f;
		_rotTimer = 0f;
		_toRot = 0f;
	}

	public void SetTarget(GameObject go)
	{
		_object = go;

		Reset();

        EventDelegate.Execute(onLoaded);
    }
	
	protected override void OnInit()
	{
		base.OnInit();
	}

    protected override void OnUpdate()
    {
		var go = TargetObject;
		if (go != null)
		{
			// Reset to center of window timer
			if (_rotTimer > 0f)
			{
				_rotTimer -= RealTime.deltaTime;

				if (_rotTimer <= 0f)
				{
					_toRot = 0f;
					_rotTimer = 0f;
					// Before easing back to zero, the angle is wrapped into -180..180 so it turns
					// the short way. For example, 350 becomes -10.
					_rot = Mathf.Repeat(_rot, 360f);

					if (_rot > 180f)
					{
						_rot -= 360f;
					}
				}
			}

			// Logarithmic tween
			if( !Mathf.Approximately(_rot, _toRot))
			{
				// Each frame covers the fraction rotationSpeed * deltaTime of the remaining gap.
				// At speed 1 and 0.02 s that is 2% per frame, which gives an ease-out.
				_rot = Mathf.Lerp(_rot, _toRot, rotationSpeed * RealTime.deltaTime);
				go.transform.localRotation = Quaternion.AngleAxis(_rot, Vector3.up);
			}
		}

        base.OnUpdate();
    }

	void OnDragStart()
	{
		// Clear the reset timer
		_rotTimer = 0f;
	}

	void OnDrag (Vector2 delta)
	{
		// A rightward drag lowers the goal angle, scaled by inputRotationScale.
		_toRot += -delta.x * inputRotationScale;
	}

	void OnDragEnd()
	{
		// Rotate back once the timeout runs out
		_rotTimer = rotateBackTimeout;
	}
}
