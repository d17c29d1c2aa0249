/*
 * Callback delegates that report an error string, alone or with one object or an object list.
 */
using System.Collections.Generic;
using UnityEngine;

public class OblaRix
{
    public delegate void AsynchronousProcedureCallbackType(string error);

    public delegate void GenericObjectCallbackType(string error, object obj);

    public delegate void GenericObjectsCallbackType(string error, List<object> objs);
}
