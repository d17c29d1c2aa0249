// Stand-in for the NGUI plug-in: UIDragScrollView, which passes drags on its object to a scroll view.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}
