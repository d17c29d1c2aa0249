/*
 * Builds one JSON document from profiler records. The constructor seeds a root with a version
 * string and two empty segments. Each AddData call turns its records into an array of objects,
 * stamps each with a source field holding the tag, and stores that array in contentProfile.
 * Convert serializes the whole root.
 */
using UnityEngine;
using System.Collections.Generic;
using Json;
using SmokeToolProfiling;

public class JsonProfilerDataConverter  : IProfilerDataConverter {
	private Json.Builder _root;

	public JsonProfilerDataConverter() {
		_root = new Json.Builder();
		_root["version"] =  "1.0";																			//schema version
		_root["contentProfile"] = new Json.Builder();														//content profile segment
		_root["hardwareProfile"] = new Json.Builder();														//hardware profile segment
	}

	public void AddData(string tag, List<ProfilerData> profilerData) {
		Json.Builder builder = new Json.Builder();

		for( int i = 0; i < profilerData.Count; ++i ) {
			Json.Builder entry = profilerData[i].ToJson();
			// Entries from different calls are nested in separate arrays, so the tag on each entry
			// records where it came from.
			entry["source"] = tag;
			builder[i] = entry;
		}

		// The slot index is the segment's current Size, so each call is placed after earlier ones.
		// For example, after two calls the third array goes to index 2.
		int index = _root["contentProfile"].Size;
		_root["contentProfile"][index] = builder;
	}

	public void AddData(string tag, List<TimeValuePair<float>> profilerData) {
		Json.Builder builder = new Json.Builder();

		for( int i = 0; i < profilerData.Count; ++i ) {
			Json.Builder entry = profilerData[i].ToJson();
			entry["source"] = tag;
			builder[i] = entry;
		}

		int index = _root["contentProfile"].Size;
		_root["contentProfile"][index] = builder;
	}

	public void AddData(string tag, List<TimeValuePair<string>> profilerData) {
		Json.Builder builder = new Json.Builder();

		for( int i = 0; i < profilerData.Count; ++i ) {
			Json.Builder entry = profilerData[i].ToJson();
			entry["source"] = tag;
			builder[i] = entry;
		}

		int index = _root["contentProfile"].Size;
		_root["contentProfile"][index] = builder;
	}

	public string Convert() {
		return Json.Writer.Write(_root, true, "    ");
	}
}
