/*
 * Holds, for each format identifier, an ordered list of field-to-template pairs that describe how
 * an inbox message is shown. Setup starts an asynchronous load of a text asset. IsLoaded becomes
 * true only when the callback has run, and until then GetFormatsOrDefault returns null. The
 * callback guarantees a "Default" entry, which lookups fall back to. Teardown empties the table
 * and clears IsLoaded.
 */
using Json;
using System.Collections.Generic;
using UnityEngine;

public class InboxDisplayFormatManager
{
    private Dictionary<string, List<Format>> _formats;

    public static readonly string DefaultFormat = "Default";

    public bool IsLoaded { get; private set; }

    public void Setup(AssetManager assets)
    {
        assets.LoadAssetAsync<TextAsset>(Files.InboxMessageDisplayFormatsFile, OnDataLoaded);
    }

    public void Teardown()
    {
        // The null check covers Teardown running before the load callback has filled the table.
        if (_formats != null)
        {
            _formats.Clear();
            _formats = null;
        }
        IsLoaded = false;
    }

    private void OnDataLoaded(AssetHandle<TextAsset> handle, object _param)
    {
        if (handle != null && handle.asset != null)
        {
            // The text is expected to be an object that maps each identifier to a list of objects
            // with field, template and args keys.
            _formats = handle.asset.text.Parse().AsObjectDictionary(v => v.AsObjectList(Format.FromJson));
        }
        else
        {
            // A missing asset still yields an empty table, so the built-in Default list below is
            // added and lookups keep working.
            _formats = new Dictionary<string, List<Format>>();
        }

        // A Default entry in the loaded file takes precedence, and the built-in four-field list is
        // used only when the file has none.
        if (!_formats.ContainsKey(DefaultFormat))
        {
            var formats = new List<Format>(4);
            formats.Add(new Format("header", "headerTemplate"));
            formats.Add(new Format("body", "textTemplate"));
            formats.Add(new Format("image", "imageTemplate"));
            formats.Add(new Format("rewards", "rewardsTemplate"));
            _formats[DefaultFormat] = formats;
        }

        IsLoaded = true;
    }

    public List<Format> GetFormatsOrDefault(string formatIdentifier)
    {
        List<Format> retVal = null;

        if (_formats != null && !string.IsNullOrEmpty(formatIdentifier))
        {
            _formats.TryGetValue(formatIdentifier, out retVal);
        }

        // This covers a null or empty identifier and an identifier the table lacks, such as
        // "Promo", which both get the Default list.
        if (retVal == null && _formats != null)
        {
            _formats.TryGetValue(DefaultFormat, out retVal);
        }
        return retVal;
    }

    public class Format
    {
        public Format(string field, string template, Json.Value args = null)
        {
            Field = field;
            Template = template;
            // Args is never null, because an omitted argument becomes an empty object.
            Args = args ?? Json.Factory.CreateObject();
        }

        public string Field { get; private set; }

        public string Template { get; private set; }

        public Json.Value Args { get; private set; }

        public static Format FromJson(Json.Value v)
        {
            return new Format(v["field"].AsString, v["template"].AsString, v["args"]);
        }

        public override string ToString()
        {
            // For example, this prints "[body->textTemplate]".
            return string.Format("[{0}->{1}]", Field, Template);
        }
    }
}
