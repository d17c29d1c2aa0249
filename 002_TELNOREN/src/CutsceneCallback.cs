/// <summary>
/// Cutscene callback that receives the encounter number and the completion and victory flags, and
/// returns a bool.
/// </summary>
public delegate bool CutsceneCallback(int encounterNumber, bool battleComplete, bool victory);
