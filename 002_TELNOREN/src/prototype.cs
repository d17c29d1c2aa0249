using Json;
using System.Collections.Generic;
using System;

// A "Prototype" is set up from Json data
public abstract class Prototype
{
    private string _protoID;
    protected Value _data;

    #region Public interface

    /// <summary>
    /// No more than one instance per prototype may be alive at a time.This
    /// stipulation isn't enforced, unfortunately, since the prototype has no notion
    /// of any other instances.  Instances are responsible for ensuring this condition
    /// before use, and are expected to mark themselves as invalid instances if they
    /// detect another instance prior to initialization.
    /// </summary>
    public virtual void Setup(string id, Value data)
    {
        // Setup is only meant to run once per instance until Teardown clears the ID; the assert
        // reports both the old and the new ID.
        DebugUtils.Assert(_protoID == null,
                          "Attempting to set protoID on prototype multiple times, from ", _protoID,
                          " to ", id);

        _protoID = id;
        _data = data;

        // OnSetup runs after the ID and data are stored, so overrides can read both.
        OnSetup();
    }

    /// <summary>
    /// Teardown is done.  The derived class can also do any needed teardown
    /// in its destructor.
    /// </summary>
    public void Teardown()
    {
        _protoID = null;
        _data = null;
    }

    #endregion Public interface

    #region Destructor

    /// <summary>
    /// Destructor, only called for garbage collected instances. Instances
    /// may also manually call Teardown().
    /// </summary>
    ~Prototype()
    {
        Teardown();
    }

    #endregion Destructor

    #region Properties

    public string ProtoID { get { return this._protoID; } }

    #endregion Properties

    #region Protected API

    // Called when the prototype has been initialized from Json data.
    protected virtual void OnSetup()
    {
    }

    #endregion Protected API

    #region Protected helper functions to make conversion of data easier.

    public static List<string> AsStringList(Value data, bool forceLowercase = false)
    {
        // Capacity comes from Size, and each element is converted in array order.
        List<string> result = new List<string>(data.Size);
        data.ForeachArray((int index, Value value)=>{
            result.Add(forceLowercase ? FrameworkHelpers.GetNullableLowercasedString(value.AsString) : value.AsString);
        });

        return result;
    }

    public static string[] AsStringArray(Value data, bool forceLowercase = false)
    {
        // Elements are stored by their index, so the array lines up with the JSON array positions.
        string[] result = new string[data.Size];
        data.ForeachArray((int index, Value value)=>{
            result[index] = forceLowercase ? FrameworkHelpers.GetNullableLowercasedString(value.AsString) : value.AsString;
        });

        return result;
    }

    public static List<int> AsIntList(Value data)
    {
        List<int> result = new List<int>(data.Size);
        data.ForeachArray((int index, Value value) => {
            result.Add(value.AsInt);
        });

        return result;
    }

    public static List<float> AsFloatList(Value data)
    {
        List<float> result = new List<float>(data.Size);
        data.ForeachArray((int index, Value value) => {
            result.Add(value.AsFloat);
        });

        return result;
    }

    public static List<long> AsLongList(Value data)
    {
        List<long> result = new List<long>(data.Size);
        data.ForeachArray((int index, Value value) => {
            result.Add(value.AsLong);
        });

        return result;
    }

    public static T AsObject<T>(Value data, Converter<Value, T> converter)
    {
        return converter(data);
    }

    public static List<T> AsObjectList<T>(Value data, Converter<Value, T> converter)
    {
        List<T> result = new List<T>(data.Size);
        data.ForeachArray((int index, Value value) => {
            result.Add(converter(value));
        });

        return result;
    }

    public static T[] AsObjectArray<T>(Value data, Converter<Value, T> converter)
    {
        T[] result = new T[data.Size];
        data.ForeachArray((int index, Value value) => {
            result[index] = converter(value);
        });

        return result;
    }

    public static Dictionary<string, string> AsStringDictionary(Value data)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>(data.Size);
        // A repeated key makes Add throw, so the whole conversion fails.
        data.ForeachObject((string key, Value value) => {
            dict.Add(key, value.AsString);
        });

        return dict;
    }

    public static Dictionary<string, int> AsIntDictionary(Value data)
    {
        Dictionary<string, int> dict = new Dictionary<string, int>(data.Size);
        data.ForeachObject((string key, Value value) => {
            dict.Add(key, value.AsInt);
        });

        return dict;
    }

    public static Dictionary<string, T> AsObjectDictionary<T>(Value data, Converter<Value, T> converter)
    {
        Dictionary<string, T> dict = new Dictionary<string, T>(data.Size);
        data.ForeachObject((string key, Value value) => {
            dict.Add(key, converter(value));
        });

        return dict;
    }

    public static T[] AsEnumArray<T>(Value data)
    {
        T[] arr = new T[data.Size];
        data.ForeachArray((int index, Value value) => {
            // Enum.Parse throws on a name the enum does not contain, and the match is
            // case-sensitive.
            arr[index] = (T)Enum.Parse(typeof(T), value.AsString);
        });

        return arr;
    }

    public static T AsEnum<T>(Value data)
    {
        return (T)Enum.Parse(typeof(T), data.AsString);
    }

    #endregion Protected helper functions to make conversion of data easier.
}
