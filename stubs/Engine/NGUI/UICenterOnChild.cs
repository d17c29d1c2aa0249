// Stand-in for the NGUI plug-in: UICenterOnChild, which scrolls its scroll view so that a child is at the view's centre.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;

	GameObject mCenteredObject;

	public GameObject centeredObject { get { return mCenteredObject; } }

	/// <summary>Moves the scroll view above this object so that the target is at its centre, then reports it.</summary>
	public void CenterOn(Transform target)
	{
		if (target == null) return;
		UIScrollView sv = gameObject.GetComponentInParent<UIScrollView>();
		if (sv != null)
		{
			Vector3 p = NGUIMath.ToAncestorSpace(target, Vector3.zero, sv.transform);
			sv.CenterOn(p);
		}
		mCenteredObject = target.gameObject;
		if (onCenter != null) onCenter(mCenteredObject);
	}
}
