/*
 * Converts between flat JSON objects and URL query strings, escaping values on the way out and
 * unescaping them on the way in. Incoming values become JSON booleans when they read true or false
 * in any case, and JSON strings otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;

public static class StringlyTypedJsonHelper
{
    public static string JsonObjectToQueryString(Json.Value json, bool addLeadingAmpersand = false)
    {
        // Each member becomes key=value with both sides escaped, and a null member gives an empty
        // value; for example, {a:"x y", b:null} gives "a=x%20y&b=".
        string result = string.Join("&", json.MemberNames.Select(key =>
            Uri.EscapeDataString(key) + "=" + ( json[key].IsNull ? string.Empty : Uri.EscapeDataString(json[key].AsString) )
        ).ToArray()).Trim();
        if (string.IsNullOrEmpty(result))
        {
            return string.Empty;
        }
        return addLeadingAmpersand ? '&' + result : result;
    }

    public static Json.Value QueryStringToJsonObject(List<KeyValuePair<string, string>> paramList)
    {
        // A null list gives an empty object; keys are used as given, and duplicate keys make
        // ToDictionary throw.
        return paramList == null ? Json.Factory.CreateObject() : Json.Parser.ParseObject(paramList.ToDictionary(pair => pair.Key,
                                                                                                                pair => JsonValueFromString(Uri.UnescapeDataString(pair.Value))));
    }

    public static Json.Value QueryStringToJsonObject(string queryString)
    {
        Json.Value result = Json.Factory.CreateObject();
        string[] paramsList = queryString.Split('&');
        for (int i = 0; i < paramsList.Length; ++i)
        {
            // Splitting only at the first '=' keeps any later ones in the value, so "a=1=2&b"
            // gives a:"1=2" and b:null.
            string[] keyValue = paramsList[i].Split(new [] { '=' }, 2);
            if (keyValue.Length >= 2)
            {
                string key = keyValue[0];
                string value = Uri.UnescapeDataString(keyValue[1]);
                result[key] = JsonValueFromString(value);
            }
            else if (keyValue.Length == 1)
            {
                result[keyValue[0]] = Json.Factory.Null;
            }
        }
        return result;
    }

    public static Json.Value JsonValueFromString(string value)
    {
        if (value.ToLower() == bool.TrueString.ToLower())
        {
            return Json.Factory.CreateBoolean(true);
        }
        else if (value.ToLower() == bool.FalseString.ToLower())
        {
            return Json.Factory.CreateBoolean(false);
        }
        return Json.Factory.CreateString(value);
    }
}
