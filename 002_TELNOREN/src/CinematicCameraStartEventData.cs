/*
 * Holds a source performer id and its list of target performer ids.
 */
using System.Collections.Generic;

public class CinematicCameraStartEventData
{
	public string sourcePerformerID;
	public List<string> targetPerformerIDs;
}
