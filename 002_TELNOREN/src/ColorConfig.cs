/*
 * Holds a named colour setting with a gradient flag and two colours, and converts it to and from a
 * JSON value. Parse reads Name, Gradient and the integer R, G, B and optional A channels of
 * MainColor and SubColor. ToJson writes the same keys back, turning each float channel into an
 * integer through WriteColor.
 */
using UnityEngine;
using Json;

public class ColorConfig
{
    public string Name
    {
        get;
        set;
    }

    public string NameLower
    {
        get;
        set;
    }

    public bool Gradient
    {
        get;
        set;
    }

    public Color MainColor
    {
        get;
        set;
    }

    public Color SubColor
    {
        get;
        set;
    }

    public void Parse(Json.Value v)
    {
        Name = v["Name"].AsString;
        // NameLower is set only here and is not written by ToJson.
        NameLower = Name.ToLower();
        Gradient = v["Gradient"].AsBoolean;
        Json.Value mainColorJson = v["MainColor"];
        // A missing A key gives 255, so a colour stored without alpha loads as fully opaque.
        var alpha = mainColorJson["A"].IsNull ? 255 : mainColorJson["A"].AsInt;
        MainColor = new IntRGBColor(mainColorJson["R"].AsInt, mainColorJson["G"].AsInt, mainColorJson["B"].AsInt, alpha).Color;
        Json.Value subColorJson = v["SubColor"];
        alpha = subColorJson["A"].IsNull ? 255 : subColorJson["A"].AsInt;
        SubColor = new IntRGBColor(subColorJson["R"].AsInt, subColorJson["G"].AsInt, subColorJson["B"].AsInt, alpha).Color;
    }

    public Json.Value ToJson()
    {
        Json.Builder setting = new Json.Builder();
        setting["Name"] = Name;
        setting["Gradient"] = Gradient;
        setting["MainColor"] = WriteColor(MainColor);
        setting["SubColor"] = WriteColor(SubColor);
        return setting;
    }

    Json.Builder WriteColor(Color c)
    {
        Json.Builder color = new Json.Builder();
        // The cast truncates: a channel of 0.5 gives (int)127.5 = 127, not 128.
        color["R"] = (int)(c.r * 255);
        color["G"] = (int)(c.g * 255);
        color["B"] = (int)(c.b * 255);
        color["A"] = (int)(c.a * 255);
        return color;
    }
}
