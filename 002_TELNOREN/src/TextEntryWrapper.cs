/*
 * Binds a keyboard from KeyboardFactory to a UILabel. The constructor opens it, empty or seeded
 * with the label's text, and saves the label's text. Update must run each frame to copy keyboard
 * text into the label and close once input is done. Close restores the saved text on cancel or
 * otherwise passes the final text to the callback; IsFinished then turns true.
 */
using System;
using UnityEngine;

public class TextEntryWrapper
{
    private IKeyboard _activeKeyboard;
    private UILabel _targetLabel;
    private Action<string> _publishCallback;

    private string _originalText;

    public TextEntryWrapper(UILabel targetLabel, System.Action<string> publishCallback = null, bool clearOnOpen = true)
    {
        // Saved so a canceled entry can put the label back as it was.
        _originalText = String.Copy(targetLabel.text);
        _targetLabel = targetLabel;
        _publishCallback = publishCallback;
        _activeKeyboard = KeyboardFactory.Open(clearOnOpen ? string.Empty : _targetLabel.text, TouchScreenKeyboardType.Default, false, false, false, false);
        
        _activeKeyboard.hideInput = true;
    }

    public bool IsFinished
    {
        get
        {
            return _activeKeyboard == null;
        }
    }

    ~TextEntryWrapper()
    {
        Close();
    }

	public void Update()
    {
        if (_targetLabel.text != _activeKeyboard.text)
        {
            _targetLabel.text = _activeKeyboard.text;
        }

        if (_activeKeyboard.done)
        {
            Close();
        }
    }

    public void Close()
    {
        if (_activeKeyboard != null)
        {
            if (_activeKeyboard.wasCanceled)
            {
                _targetLabel.text = _originalText;
            }
            else if (_publishCallback != null)
            {
                _publishCallback.Invoke(_activeKeyboard.text);
            }

            _activeKeyboard.active = false;
            // Nulling the keyboard makes later Close calls, including the finalizer's, do nothing.
            _activeKeyboard = null;
        }
    }
}
