using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// If this is edited, also edit the Experience Adjust variables (and possibly changes values.json).
/// </summary>
public enum AdjustmentActionType
{
    Subtraction = -1,
    None = 0,
    Addition = 1
}
