/*
 * Converts alliance records between the Json library's Value trees and plain objects: search
 * results, alliance info, emblem settings and creation-failure details. AllianceInfoData reads
 * top-level fields plus a nested "data" block holding the description, notice, privacy flag, owner
 * and an optional emblem. AllianceEmblemData keeps one image and one color per emblem layer in a
 * dictionary, and a layer with no entry falls back to the alliance config defaults with a logged
 * warning. ConvertToJson on the info and emblem classes writes the same key names back out.
 */
using System;
using System.Collections.Generic;
using Json;
using UnityEngine;

public class AllianceEmblemData
{
    /// <summary>
    /// One layer's look. Both fields start from the alliance config defaults when an instance is
    /// created, so a layer set only by image keeps the default color, and the reverse.
    /// </summary>
    public class AllianceSingleEmblemData
    {
        public string emblemImage = RalveRen.Instance.GetAllianceConfigManager().defaultEmblemImage;
        public Color emblemColor = RalveRen.Instance.GetAllianceConfigManager().defaultEmblemColor.Color;
    };

    public bool isPredefined;
    /// <summary>
    /// Keyed by layer; a layer is present only after SetEmblemImage or SetEmblemColor has run for
    /// it.
    /// </summary>
    private Dictionary<AllianceEmblemIconType, AllianceSingleEmblemData> _data = new Dictionary<AllianceEmblemIconType, AllianceSingleEmblemData>();

    public AllianceEmblemData() {}

    public AllianceEmblemData(Value v)
    {
        isPredefined = v["isPredefined"].AsBoolean;

        Value icons = v["icons"];
        // Array position decides the layer: 0 is Symbol, 1 is Shield, 2 is Mantle, and entries
        // past index 2 are ignored.
        icons.ForeachArray(delegate(int i, Value value)
        {
            if (i == 0)
            {
                SetEmblemImage(AllianceEmblemIconType.Symbol, value.AsString);
            }
            else if (i == 1)
            {
                SetEmblemImage(AllianceEmblemIconType.Shield, value.AsString);
            }
            else if (i == 2)
            {
                SetEmblemImage(AllianceEmblemIconType.Mantle, value.AsString);
            }
        });

        Value colors = v["colors"];
        colors.ForeachArray(delegate(int i, Value value)
        {
            // Built from three channels only, so alpha takes Unity's default of 1. Colors use the
            // same 0/1/2 layer order as icons.
            Color tempCol = new Color(value["R"].AsFloat, value["G"].AsFloat, value["B"].AsFloat);
            if (i == 0)
            {
                SetEmblemColor(AllianceEmblemIconType.Symbol, tempCol);
            }
            else if (i == 1)
            {
                SetEmblemColor(AllianceEmblemIconType.Shield, tempCol);
            }
            else if (i == 2)
            {
                SetEmblemColor(AllianceEmblemIconType.Mantle, tempCol);
            }
        });
    }

    public Value ConvertToJson()
    {
        Builder ret = new Builder();
        ret["isPredefined"] = isPredefined;

        List<Value> icons = new List<Value>();
        List<Value> colors = new List<Value>();
        // Writes one icon and one color for each layer present in the dictionary. Layers never set
        // are left out, and alpha is not written.
        foreach (KeyValuePair<AllianceEmblemIconType, AllianceSingleEmblemData> pair in _data)
        {
            icons.Add(Factory.CreateString(pair.Value.emblemImage));

            Value colorVal = Factory.CreateObject(null);
            Color col = pair.Value.emblemColor;
            colorVal["R"] = Factory.CreateFloat(col.r);
            colorVal["G"] = Factory.CreateFloat(col.g);
            colorVal["B"] = Factory.CreateFloat(col.b);
            colors.Add(colorVal);
        }

        ret["icons"] = new Builder(Factory.CreateArray(icons));
        ret["colors"] = new Builder(Factory.CreateArray(colors));
        return ret;
    }

    public string GetEmblemImage(AllianceEmblemIconType type)
    {
        AllianceSingleEmblemData tempData = new AllianceSingleEmblemData();
        // A layer with no entry logs a warning and gets the configured default image.
        if (_data.TryGetValue(type, out tempData))
        {
            return tempData.emblemImage;
        }

        // Return default
        LoggingManager.LogWarning("Alliance Emblem images undefined for the type " + type.ToString());
        return RalveRen.Instance.GetAllianceConfigManager().defaultEmblemImage;
    }
    public void SetEmblemImage(AllianceEmblemIconType type, string newEmblem)
    {
        // Updates an existing layer in place. Otherwise it adds a new layer whose color stays the
        // configured default.
        if (_data.ContainsKey(type))
        {
            AllianceSingleEmblemData tempData = _data[type];
            tempData.emblemImage = newEmblem;
            _data[type] = tempData;
        }
        else
        {
            AllianceSingleEmblemData newData = new AllianceSingleEmblemData();
            newData.emblemImage = newEmblem;
            _data.Add(type, newData);
        }
    }

    public Color GetEmblemColor(AllianceEmblemIconType type)
    {
        AllianceSingleEmblemData tempData = new AllianceSingleEmblemData();
        // A missing layer yields the configured default color, as GetEmblemImage does for images.
        if (_data.TryGetValue(type, out tempData))
        {
            return tempData.emblemColor;
        }

        // Return default
        LoggingManager.LogWarning("Alliance Emblem colors undefined for the type " + type.ToString());
        return RalveRen.Instance.GetAllianceConfigManager().defaultEmblemColor.Color;
    }

    public void SetEmblemColor(AllianceEmblemIconType type, Color newColor)
    {
        if (_data.ContainsKey(type))
        {
            AllianceSingleEmblemData tempData = _data[type];
            tempData.emblemColor = newColor;
            _data[type] = tempData;
        }
        else
        {
            AllianceSingleEmblemData newData = new AllianceSingleEmblemData();
            newData.emblemColor = newColor;
            _data.Add(type, newData);
        }
    }
}

public class AllianceSearchData
{
    public AllianceInfoData allianceInfo;
    public AllianceUserData leaderInfo;
    public int numMembers;

    /// <summary>
    /// Each nested record is read through its own Value constructor.
    /// </summary>
    public AllianceSearchData(Value v)
    {
        allianceInfo = new AllianceInfoData(v["allianceInfo"]);
        leaderInfo = new AllianceUserData(v["leaderInfo"]);
        numMembers = v["numMembers"].AsInt;
    }
}

public class AllianceInfoData
{
    public AllianceEmblemData emblem;
    public bool isPrivate;
    public int numMembers;

    public string name = String.Empty;
    public string id = String.Empty;
    public string ownerId = String.Empty;
    public string ownerUserName = String.Empty;
    public string description = String.Empty;
    public string notice = String.Empty;

    public AllianceInfoData() { }

    public AllianceInfoData(Value v)
    {
        name = v["name"].AsString;
        id = v["id"].AsString;
        numMembers = v["numMembers"].AsInt;
        ownerUserName = v["ownerUserName"].AsString;

        // The "data" block may arrive as a JSON-encoded string or as an object. A non-empty string
        // is parsed; otherwise the value is read directly. When the block is absent, description,
        // notice and owner keep their empty defaults and isPrivate stays false.
        Value data = v["data"];
        if (!data.IsEmpty)
        {
            Value val;
            if (!String.IsNullOrEmpty(data.AsString))
                val = Parser.Parse(data.AsString);
            else
                val = data;

            description = val["description"].AsString;
            notice = val["notice"].AsString;
            isPrivate = val["isPrivate"].AsBoolean;
            ownerId = val["owner"].AsString;

            // emblem stays null when none is sent; the getters below handle that case.
            if (!val["emblem"].IsEmpty)
                emblem = new AllianceEmblemData(val["emblem"]);
        }
    }

    public Value ConvertToJson()
    {
        Builder ret = new Builder();
        ret["name"] = name;
        ret["id"] = id;

        // Written back as a nested object rather than an encoded string. The constructor accepts
        // either form.
        Builder data = new Builder();
        data["isPrivate"] = isPrivate;
        data["description"] = description;
        data["notice"] = notice;
        data["owner"] = ownerId;
        if (emblem != null)
            data["emblem"] = new Builder(emblem.ConvertToJson());

        ret["numMembers"] = numMembers;
        ret["ownerUserName"] = ownerUserName;
        ret["data"] = data;
        return ret;
    }

    public string GetEmblemImage(AllianceEmblemIconType type)
    {
        // Without an emblem this returns an empty string, not the config default that
        // AllianceEmblemData gives for a missing layer.
        if (emblem != null)
        {
            return emblem.GetEmblemImage(type);
        }
        return string.Empty;
    }

    public Color GetEmblemColor(AllianceEmblemIconType type)
    {
        if (emblem != null)
        {
            return emblem.GetEmblemColor(type);
        }
        // Black with alpha 1 when the alliance has no emblem.
        return new Color(0f, 0f, 0f);
    }
}

public class AllianceCreateFailData
{
    public string Error = String.Empty;
    public string Hashed = String.Empty;

    public AllianceCreateFailData() {}

    public AllianceCreateFailData(Value val)
    {
        // Each key is read only when present, so a missing one leaves the empty-string default.
        if (!val["error"].IsEmpty)
            Error = val["error"].AsString;

        if (!val["hashed"].IsEmpty)
            Hashed = val["hashed"].AsString;
    }
}
