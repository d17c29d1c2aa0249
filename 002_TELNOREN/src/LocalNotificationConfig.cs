/*
 * Holds one local notification's settings, filled by Load from a JSON object. StartTime and
 * EndTime may be given either as a date string, converted to seconds since the Unix epoch, or as a
 * number stored unchanged, while the two window times keep their parsed DateTime values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalNotificationConfig
{
	public string ID;

	public bool enabled;

	public string eventTrigger;

	public long scheduleOffset;

	public long repeatInterval;

	public int maximumSimultaneous;

	public int initialPriority;

	public int repeatPriority;

	public long startTimestamp;

	public long endTimestamp;

	public DateTime startWindowLocalTime;

	public DateTime endWindowLocalTime;

	public string notificationTag;

	public int broadcastID;

	public int badgeNumber;

	public string title;

	public string experimentID;

	public List<string> experimentBody;

	public void Load(Json.Value data)
	{
		this.ID = data["ID"].AsString;
		this.enabled = data["Enabled"].AsBoolean;
		this.eventTrigger = data["EventTrigger"].AsString;
		this.scheduleOffset = data["ScheduleOffset"].AsLong;
		this.repeatInterval = data["RepeatInterval"].AsLong;
		this.maximumSimultaneous = data["MaximumSimultaneous"].AsInt;
		this.initialPriority = data["InitialPriority"].AsInt;
		this.repeatPriority = data["RepeatPriority"].AsInt;
		// This is the Unix epoch. Like the parsed times below, it is not converted to another zone.
		TimeSpan epoch = new TimeSpan(new DateTime(1970, 1, 1).Ticks);
		// A numeric value goes unchanged into the same field that the string branch fills with
		// seconds.
		if (data["StartTime"].IsString)
		{
			TimeSpan startTime = new TimeSpan(DateTime.Parse(data["StartTime"].AsString).Ticks);
			// A string time becomes seconds since the epoch. For example, "1970-01-02" gives 86400.
			this.startTimestamp = (long)(startTime - epoch).TotalSeconds;
		}
		else
		{
			this.startTimestamp = data["StartTime"].AsLong;
		}
		if (data["EndTime"].IsString)
		{
			TimeSpan endTime = new TimeSpan(DateTime.Parse(data["EndTime"].AsString).Ticks);
			this.endTimestamp = (long)(endTime - epoch).TotalSeconds;
		}
		else
		{
			this.endTimestamp = data["EndTime"].AsLong;
		}
		// Unlike the start and end times, these keep the full DateTime; DateTime.Parse throws if
		// the text is not a date.
		this.startWindowLocalTime = DateTime.Parse(data["StartWindowLocalTime"].AsString);
		this.endWindowLocalTime = DateTime.Parse(data["EndWindowLocalTime"].AsString);
		this.notificationTag = data["notificationTag"].AsString;
		this.broadcastID = data["broadcastID"].AsInt;
		this.badgeNumber = data["BadgeNumber"].AsInt;
		this.title = data["Title"].AsString;
		this.experimentID = data["ExperimentID"].AsString;
		// A fresh list on each Load keeps a repeated load from appending to earlier entries.
		this.experimentBody = new List<string>();
		data["ExperimentBody"].ForeachArray(delegate(int i, Json.Value v)
		{
			this.experimentBody.Add(v.AsString);
		});
	}
}
