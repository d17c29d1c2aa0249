/// <summary>
///   ID's for appropriate AI json Files that may be used / include / reference in other AI config files.
///   If this is updated please ensure the json file is updated to match.
/// </summary>
public enum AISet {
  Basic,
}
