/*
 * Copies files from StreamingAssets into a local data folder and reads them back from there. The
 * static entry point creates a temporary GameObject carrying this component to run the copying
 * coroutine, which destroys that GameObject after firing the callback.
 */
using System.IO;
using System.Collections;
using Xenon;
using UnityEngine;

public class StreamingAssetsLoader : MonoBehaviour
{
	
	private static string DATA_PATH = TELNORENUtilities.GetDataPath(false);
	
	public static void CacheFilesFromStreamingAssets(string[] filenames, System.Action callback)
	{
		// An empty list fires the callback at once without creating a GameObject.
		if (filenames.Length == 0)
		{
			if(callback != null) callback();
			return;
		}
		
		var go = new GameObject("StreamingAssetLoader - " + filenames[0] + " and more");
		var streamingAssetLoader = go.AddComponent<StreamingAssetsLoader>();
		streamingAssetLoader.StartCoroutine(streamingAssetLoader.ReadFromFile(filenames, callback));
	}
	
	public IEnumerator ReadFromFile(string[] filenames, System.Action callback)
	{
		foreach(string filename in filenames)
		{
			var cachedFilePath = Path.Combine(DATA_PATH, filename);
			var path = Path.Combine(Application.streamingAssetsPath, filename);
			var www = new WWW(path);
			// Files are fetched one at a time; a failed read is logged and skipped, and the
			// callback still fires after the last file.
			yield return www;
			
			if(string.IsNullOrEmpty(www.error))
			{
				File.WriteAllText(cachedFilePath, www.text);
			}
			else
			{
				Debug.LogError("Could not decode: " + filename);
			}
		}
		
		if(callback != null) callback();
		Destroy(gameObject);
	}
	
	public static string GetFileAsString(string filename)
	{
		var cachedFilePath = Path.Combine(DATA_PATH, filename);
		if(File.Exists(cachedFilePath))
		{
			return File.ReadAllText(cachedFilePath);
		}
		// Null means no copy has been cached under this name.
		return null;
	}
	
	public static string GetFilePath(string filename)
	{
		return Path.Combine(DATA_PATH, filename);
	}
}
