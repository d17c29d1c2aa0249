// Stand-in for the NGUI plug-in: NGUIText, the text helper (alignment names, the current fonts, markup stripping).
using System.Text;
using UnityEngine;

public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}

	public static UIFont bitmapFont;
	public static Font dynamicFont;

	/// <summary>Removes the bracket codes of NGUI markup ([ff0000], [-], [b], [url=...], ...) and keeps the text.</summary>
	public static string StripSymbols(string text)
	{
		if (text == null) return null;
		StringBuilder sb = new StringBuilder(text.Length);
		for (int i = 0; i < text.Length; )
		{
			if (text[i] == '[')
			{
				int end = text.IndexOf(']', i + 1);
				if (end > i && IsSymbol(text.Substring(i + 1, end - i - 1)))
				{
					i = end + 1;
					continue;
				}
			}
			sb.Append(text[i]);
			++i;
		}
		return sb.ToString();
	}

	static bool IsSymbol(string code)
	{
		switch (code)
		{
			case "-": case "b": case "/b": case "i": case "/i": case "u": case "/u": case "s": case "/s":
			case "sub": case "/sub": case "sup": case "/sup": case "c": case "/c": case "/url":
				return true;
		}
		if (code.StartsWith("url=")) return true;
		if (code.Length != 6 && code.Length != 8) return false;
		foreach (char ch in code)
			if (!System.Uri.IsHexDigit(ch)) return false;
		return true;
	}
}
