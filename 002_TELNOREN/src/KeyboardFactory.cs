using System;
using UnityEngine;

public class KeyboardFactory
{
    private class DeviceKeyboard : IKeyboard
    {
        private TouchScreenKeyboard _keyboard;

        public bool active
        {
            get { return _keyboard.active; }
            set { _keyboard.active = value; }
        }

        public void Open(string t, TouchScreenKeyboardType o, bool autocorrect, bool multiline, bool secure, bool alert)
        {
            _keyboard = TouchScreenKeyboard.Open(t, o, autocorrect, multiline, secure, alert);
        }

        public bool hideInput
        {
            get { return TouchScreenKeyboard.hideInput; }
            set { TouchScreenKeyboard.hideInput = value; }
        }

        public string text
        {
            get { return _keyboard.text; }
            set { _keyboard.text = value; }
        }

        public bool done
        {
            get { return _keyboard.done; }
        }

        public bool wasCanceled
        {
            get { return _keyboard.wasCanceled; }
        }
    }

    class EditorKeyboard : IKeyboard
    {
        enum EditorKeyboardInputState
        {
            Idle,
            Confirm,
            Canceled,
        }
        EditorKeyboardInputState _state;

        public bool active { get; set; }

        public void Open(string t, TouchScreenKeyboardType o, bool autocorrect, bool multiline, bool secure, bool alert)
        {
            _state = EditorKeyboardInputState.Idle;
            text = t;
        }

        public bool hideInput { get; set; }

        public string text { get; set; }

        public bool done
        {
            get
            {
                bool exiting = Input.GetKeyDown(KeyCode.Escape);
                if (exiting == false)
                {
                    string s = Input.inputString;
                    foreach (char c in s)
                    {
                        if (c == '\b' && text.Length != 0)
                        {
                            text = text.Substring(0, text.Length - 1);
                        }
                        else if (c == '\n' || c == '\r')
                        {
                            _state = EditorKeyboardInputState.Confirm;
                        }
                        else if (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || char.IsPunctuation(c) || char.IsSymbol(c))
                        {
                            text += c;
                        }
                    }
                }
                else
                {
                    _state = EditorKeyboardInputState.Canceled;
                }

                return _state != EditorKeyboardInputState.Idle;
            }
        }

        public bool wasCanceled
        {
            get
            {
                return _state == EditorKeyboardInputState.Canceled;
            }
        }
    }

    public static IKeyboard Open(string t, TouchScreenKeyboardType o, bool autocorrect, bool multiline, bool secure, bool alert)
    {
        IKeyboard result = null;
#if UNITY_EDITOR
        result = new EditorKeyboard();
#else
        result = new DeviceKeyboard();
#endif
        result.Open(t, o, autocorrect, multiline, secure, alert);
        return result;
    }
}
