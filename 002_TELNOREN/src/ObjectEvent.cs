/*
 * Pairs an event name with an optional data object, both returned unchanged by the IEvent getters.
 */
using UnityEngine;

public class ObjectEvent : IEvent {
    private string _name;
    private object _object;

    // Constructors
    public ObjectEvent(string n, object o = null)
    {
        _name = n;
        _object = o;
    }

    // Retrieve my name
    public string GetName()
    {
        return _name;
    }

    // Acquire my data
    public object GetData()
    {
        return _object;
    }
}
