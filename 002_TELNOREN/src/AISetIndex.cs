using System;

/// <summary>
/// Index of which combat ability the AISet should target
/// </summary>
public enum AISetIndex {
  Basic,
  Heavy,
  Super,
  Epic,
  Special1,
  Special2,
  Special3,
  Special4,
  Special5,
  Special6,
  Special7,
  Special8,
  Optimal
}
