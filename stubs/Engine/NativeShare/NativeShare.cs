// Stand-in for the NativeShare plug-in (global component NativeShare), which on a device opens the
// system share sheet with a screenshot and a text. There is no share sheet here: the text of each
// share request is kept in Shared.
using System.Collections.Generic;
using UnityEngine;

public class NativeShare : MonoBehaviour
{
	/// <summary>The texts of the share requests made, in order.</summary>
	public readonly List<string> Shared = new List<string>();

	public void ShareScreenshotWithText(string text)
	{
		Shared.Add(text);
	}
}
