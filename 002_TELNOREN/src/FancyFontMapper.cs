/*
 * Chooses a font for the current language. In play mode GetFancyFont returns the Mappings entry
 * for the stored locale, or DefaultFont when there is no entry or the entry has no font. Outside
 * play mode it returns the given font, or DefaultFont when that is null.
 */
using UnityEngine;

public class FancyFontMapper : MonoBehaviour
{
    [System.Serializable]
    public class FontMapping
    {
        public string Language;
        public Font Font;
    }

    public Font DefaultFont;

    public FontMapping[] Mappings;

    private FontMapping _currentMapping;

    public Font GetFancyFont(Font currentFont)
    {
        Font returnFont = ( currentFont == null ) ? DefaultFont : currentFont; // Always return the DefaultFont if the given currentFont is null since we want a default if we're in edit mode.
        if( Application.isPlaying )
        {
            ResolveFontMapping();
            if( _currentMapping != null )
            {
                if( _currentMapping.Font != null )
                {
                    returnFont = _currentMapping.Font;
                }
                else
                {
                    returnFont = DefaultFont;
                }
            }
            else
            {
                returnFont = DefaultFont;
            }
        }
        return returnFont;
    }

    private void ResolveFontMapping()
    {
        // A match is cached after the first success, so a later locale change is not picked up;
        // when nothing matches, the search repeats on every call.
        if( _currentMapping == null )
        {
            string language = RalveRen.Instance.GetOptionsManager().GetString(OptionsManager.LocaleKey, Application.systemLanguage.ToString());
            for(int i = 0; i < Mappings.Length; ++i )
            {
                FontMapping mapping = Mappings[i];
                // Equals is case-sensitive, and since the loop has no break, the last matching
                // entry wins if a language is listed twice.
                if( mapping.Language.Equals(language) )
                {
                    _currentMapping = mapping;
                }
            }
        }
    }

}
