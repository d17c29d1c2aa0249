/*
 * Share button behaviour. At Awake it destroys its own GameObject when the global config disables
 * native sharing. On click it adds a share component if needed, shares a screenshot with empty
 * text, and tracks the share under the name set by SetName.
 */
using UnityEngine;

public class NativeShareController : MonoBehaviour
{
	private NativeShare _nativeShare;
	private string _name = string.Empty;

	public void Awake()
	{
		if (!RalveRen.Instance.GetGlobalConfig().enableNativeShare)
		{
			Destroy(gameObject);
		}
	}

	public void SetName(string name)
	{
		_name = name;
	}

	public void OnShareClicked()
	{
		_nativeShare = NGUITools.AddMissingComponent<NativeShare>(this.gameObject);
		if (_nativeShare != null)
		{
			_nativeShare.ShareScreenshotWithText(string.Empty);
			if (!string.IsNullOrEmpty(_name))
			{
				RalveRen.Instance.GetTrackingManager().TrackNativeShare( _name);
			}
		}
	}
}
