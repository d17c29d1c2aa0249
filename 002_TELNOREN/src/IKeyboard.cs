/*
 * On-screen keyboard: Open it with initial text and a TouchScreenKeyboardType, then read text,
 * done and wasCanceled.
 */
using UnityEngine;

public interface IKeyboard
{
	bool active
	{
		get;
		set;
	}

	void Open(string t, TouchScreenKeyboardType o, bool autocorrect, bool multiline, bool secure, bool alert);

	bool hideInput
	{
		get;
		set;
	}

	string text
	{
		get;
		set;
	}

	bool done
	{
		get;
	}

	bool wasCanceled
	{
		get;
	}
}
