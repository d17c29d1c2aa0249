/*
 * Per-viewer UI state: the selected tab, visibility, scroll position, a string-keyed map of
 * full-view flags, and lists reused to hold the stat snapshots.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlvitiaStatsViewerState
{
	public int 								tab 				= 0;

	public bool 							visible 			= true;

	public Vector2 							scroll 				= Vector2.zero;

	public Dictionary<string, bool> 		isFullView 			= new Dictionary<string, bool>();

	public List<AlvitiaWebSocketStat> 		webSocketStats 		= new List<AlvitiaWebSocketStat>();

	public List<AlvitiaSocketStat> 			socketStats 		= new List<AlvitiaSocketStat>();
}
