using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Supplies floating combat text objects to CombatTextPlayer: a new floater per message, made from
/// the floating combat text prefab, and a pool of empty tracking objects that pin world-space text
/// where its target stood. Setup before use; Teardown destroys what the pool still holds.
/// </summary>
public class CombatTextManager
{
	#region Fields

	private GameObject _floaterPrefab;
	private GenericPool<GameObject> _trackObjects;
	private List<GameObject> _createdTrackObjects;

	#endregion

	public void Setup()
	{
		_floaterPrefab = Resources.Load<GameObject>(Files.floatingCombatTextPrefabName);
		_createdTrackObjects = new List<GameObject>();
		_trackObjects = new GenericPool<GameObject>(MakeTrackObject);
	}

	/// <summary>
	/// Every tracking object this manager made is destroyed, including ones still in use.
	/// </summary>
	public void Teardown()
	{
		if (_createdTrackObjects != null)
		{
			for (int i = 0; i < _createdTrackObjects.Count; ++i)
			{
				if (_createdTrackObjects[i] != null)
				{
					Object.Destroy(_createdTrackObjects[i]);
				}
			}
			_createdTrackObjects.Clear();
		}

		if (_trackObjects != null)
		{
			_trackObjects.Drain();
		}

		_createdTrackObjects = null;
		_trackObjects = null;
		_floaterPrefab = null;
	}

	/// <summary>
	/// A new floater instance, inactive until the caller shows it; null without the prefab or
	/// before Setup.
	/// </summary>
	public GameObject CreateFloater()
	{
		if (_floaterPrefab == null)
		{
			return null;
		}

		GameObject floater = Object.Instantiate(_floaterPrefab) as GameObject;
		floater.SetActive(false);
		return floater;
	}

	/// <summary>
	/// A tracking object from the pool (a new one when the pool is empty); null before Setup.
	/// </summary>
	public GameObject GetObject()
	{
		if (_trackObjects == null)
		{
			return null;
		}
		return _trackObjects.GetObject();
	}

	/// <summary>
	/// Returns a tracking object to the pool for the next world-space text.
	/// </summary>
	public void PutObject(GameObject trackObject)
	{
		if (_trackObjects != null && trackObject != null)
		{
			_trackObjects.PutObject(trackObject);
		}
	}

	private GameObject MakeTrackObject()
	{
		GameObject trackObject = new GameObject("CombatTextTrackObject");
		trackObject.SetActive(false);
		_createdTrackObjects.Add(trackObject);
		return trackObject;
	}
}
