/*
 * Fetches text with WWW when the path contains "://", otherwise reads a local file, passes the
 * text to the callback, then destroys its own GameObject.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;

public class DownloadHelper : MonoBehaviour
{
	public void DownloadFile(string filePath, Action<string> callback)
	{
		StartCoroutine(DownloadFileCoroutine(filePath, callback));
	}

	IEnumerator DownloadFileCoroutine(string filePath, Action<string> callback)
	{
		string retVal;
		if (filePath.Contains("://"))
		{
			WWW www = new WWW(filePath);
			yield return www;
			retVal = www.text;
		}
		else
		{
			retVal = File.ReadAllText(filePath);
		}

		callback(retVal);
		Destroy(this.gameObject);
	}
}
