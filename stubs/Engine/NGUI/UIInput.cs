// Stand-in for the NGUI plug-in: UIInput, a text field that keeps its value, shows it on its label and runs onSubmit/onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public enum InputType
	{
		Standard,
		AutoCorrect,
		Password,
	}

	/// <summary>The input whose onSubmit or onChange list is running.</summary>
	public static UIInput current;

	public UILabel label;
	public int characterLimit;
	public InputType inputType = InputType.Standard;
	public Color activeTextColor = Color.white;
	public Color caretColor = new Color(1f, 1f, 1f, 0.8f);
	public Color selectionColor = new Color(1f, 0.87f, 0.55f, 0.5f);
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public bool isSelected;

	string mValue = "";
	string mDefaultText = "";

	/// <summary>Shown on the label while the value is empty.</summary>
	public string defaultText
	{
		get { return mDefaultText; }
		set
		{
			mDefaultText = value ?? "";
			UpdateLabel();
		}
	}

	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
			if (v == mValue) return;
			mValue = v;
			UpdateLabel();
			Run(onChange);
		}
	}

	/// <summary>Shows the value on the label (stars for a password), or the default text when empty.</summary>
	public void UpdateLabel()
	{
		if (label == null) return;
		if (string.IsNullOrEmpty(mValue)) label.text = mDefaultText;
		else if (inputType == InputType.Password) label.text = new string('*', mValue.Length);
		else label.text = mValue;
	}

	/// <summary>The field is submitted (the return key): runs the onSubmit list.</summary>
	public void Submit()
	{
		Run(onSubmit);
	}

	void Run(List<EventDelegate> list)
	{
		UIInput previous = current;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = previous;
		}
	}
}
