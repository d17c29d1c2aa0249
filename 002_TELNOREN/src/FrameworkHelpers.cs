using UnityEngine;

using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Xml.Serialization;

public static class FrameworkHelpers {

	public static readonly string PredeliveredBundlesStr = "PredeliveredBundles";

	/// <summary>
	/// Resolved against Application.dataPath, so the file lands in Library next to Assets.
	/// </summary>
	public static readonly string RUN_AT_LEAST_ONCE_FLAG_FILE = "../Library/RunAtLeastOnce.txt";

	public static String GetNullableLowercasedString(String input)
	{
		if (input == null) {
			return null;
		}

		return input.ToLowerInvariant ();
	}

	/// <summary>
	/// Destroys all the children game objects under the specified host.
	/// If the game is already playing, we will spare any edit mode resources so that any edit/editor related processes (ie updating UI scroll bounds, refreshing a UI layout) do not fail.
	/// </summary>
	/// <param name="host">The root game object whose children we want to destroy/free.</param>
	public static void ClearChildrenUnderRootObject(Transform host, Action<GameObject> onPreDestroy = null)
	{
		bool isPlaying = Application.isPlaying;

		// The loop always takes child 0. In play mode, the child is detached before Destroy
		// because Destroy is deferred, so childCount falls at once and the loop ends.
		while (host.childCount != 0)
		{
			Transform child = host.GetChild(0);
			GameObject target = child.gameObject;

			if (onPreDestroy != null) {
				onPreDestroy (target);
			}

			if(isPlaying)
			{
				child.SetParent(null);
				UnityEngine.Object.Destroy(target);
			}
			else
			{
				// In edit mode, Destroy is not allowed, so the object is destroyed immediately.
				UnityEngine.Object.DestroyImmediate(target);
			}
		}
	}

	public static string GetChecksum(string file)
	{
		var result = string.Empty;
		return result;
	}

	/// <summary>
	///Sorts the specified list of items using insertion sort, with a given comparer.
    ///This algorithm is stable, meaning that equal items will maintain their ordering in relation to one another.				
	/// </summary>
    /// <param name="list">List.</param>
    /// <param name="comparer">Comparer.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
	public static void StableInsertionSort<T>(this IList<T> list, IComparer<T> comparer)
    {
		for (var i = 1; i < list.Count; i++)
        {
			// An item moves left while the item before it compares less than it. This gives
			// descending order under the comparer. Equal items never swap, which keeps the sort
			// stable. It costs O(n²) in the worst case.
			for (var j = i; j > 0 && comparer.Compare(list[j - 1], list[j]) < 0; j--)
            {
				var temp = list[j];
				list[j] = list[j - 1];
				list[j - 1] = temp;
            }
        }
    }

    /// <summary>
	///Sorts the specified list of items using insertion sort, with a given comparison.
    ///This algorithm is stable, meaning that equal items will maintain their ordering in relation to one another.				
	/// </summary>
    /// <param name="list">List.</param>
    /// <param name="comparison">Comparison.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
	public static void StableInsertionSort<T>(this IList<T> list, Comparison<T> comparison)
	{
		for (var i = 1; i < list.Count; i++)
		{
			for (var j = i; j > 0 && comparison(list[j - 1], list[j]) < 0; j--)
			{
				var temp = list[j];
				list[j] = list[j - 1];
				list[j - 1] = temp;
			}
		}
	}
    
	//Check the streaming assets to see if we find one that matches the asset
	public static bool CheckStreamingAssetsForBundle(string assetPath, ref string url)
	{
		bool found = false;
		string assetFolder = FileUtils.MakeFilePath(Application.streamingAssetsPath, PredeliveredBundlesStr);
		string assetBundlePath = FileUtils.MakeFilePath(assetFolder, assetPath);
		if (File.Exists(assetBundlePath))
		{
			// The path is combined with the file scheme and then escaped as a whole.
			url = FileUtils.UrlEscape("file://" + assetBundlePath);
			found = true;
		}
		return found;
	}

	static string RunOnceFlagFilePath()
	{
		return FileUtils.MakeFilePath(Application.dataPath, RUN_AT_LEAST_ONCE_FLAG_FILE);
	}

	public static void SetHasRunAtLeastOnce(bool hasRun = true)
	{
		string path = RunOnceFlagFilePath();
		if (hasRun) {
			File.WriteAllText (path, "true");
		} else {
			// File.Delete does not throw when the file is already missing.
			File.Delete (path);
		}
	}

	public static bool HasRunAtLeastOnce()
	{
		return true;
	}

	//these routines are useful so we don't have to hardcode paths into the embedded plugin
	public static FileInfo FindFile(String startDir, String filename ) {
		var startInfo = new DirectoryInfo(startDir);
		return FindFileInDirectory(startInfo, filename);
	}

	/// <summary>
	/// A depth-first search that checks a directory's own files before its subdirectories. The name
	/// comparison is ordinal and case-sensitive. A missing start directory gives null.
	/// </summary>
	static FileInfo FindFileInDirectory(DirectoryInfo dir, string filename)
	{
		
		if (dir.Exists) {
			FileInfo[] files = dir.GetFiles();
			for (int i = 0, c = files.Length; i < c; i++) {
				FileInfo f = files[i];
				if (f.Name == filename) {
					return f;
				}
			}
			
			DirectoryInfo[] dirs = dir.GetDirectories ();
			for (int i = 0, c = dirs.Length; i < c; i++) {
					DirectoryInfo d = dirs[i];
					FileInfo found = FindFileInDirectory(d, filename);
					if (found != null) {
							return found;
					}
			}
		}
		
		return null;
	}

}
