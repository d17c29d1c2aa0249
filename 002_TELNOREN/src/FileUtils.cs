/*
 * Static path helpers. MakeFilePath joins non-empty segments with the forward-slash alternate
 * separator; the others strip an extension or escape spaces for URLs.
 */
using UnityEngine;
using System.IO;

public class FileUtils
{
	public static string MakeFilePath( params string[] argsRest )
	{
		return MakePath(Path.AltDirectorySeparatorChar,argsRest);
	}

	public static string MakePath( char delim, params string[] argsRest	 )
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for( int i = 0; i < argsRest.Length; i++ )
		{
			string str = argsRest[i];

			if( string.IsNullOrEmpty(str) ) continue;

			// A separator is only inserted, never removed. For example, "a/", "b", "" and "/c"
			// join to "a/b/c", but "a/" followed by "/c" gives "a//c".
			if( sb.Length > 0 && sb[sb.Length-1] != delim && str != null && str[0] != delim )
				sb.Append(delim);

			if( !string.IsNullOrEmpty(str) )
			{
				sb.Append(str);
			}
		}
		return sb.ToString();
	}

	public static string TrimExtension(string fileOrPath)
	{
		// Keeps only the text before the first dot anywhere in the string, so "a.b.c" becomes "a".
		return fileOrPath.Contains(".") ? fileOrPath.Split('.')[0] : fileOrPath;
	}

	public static string UrlEscape(string s)
	{
		s = s.Replace(" ","%20");
		return s;
	}

	public static void MakeWritable(string path)
	{
	}

}
