/*
 * Collects profiler records into one CSV text. Each AddData call appends a tag line, then one line
 * per record taken from that record's ToCSV. Convert returns everything appended so far. Sections
 * appear in call order, and the builder is never cleared, so later Convert calls return text that
 * includes earlier sections.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using SmokeToolProfiling;

///Formats profiler data into comma-separated values.
public class CSVProfilerDataConverter  : IProfilerDataConverter {
	private const string NEWLINE = "\n";

	private StringBuilder _builder;

	public CSVProfilerDataConverter() {
		_builder = new StringBuilder();
	}

	public void AddData(string tag, List<ProfilerData> profilerData) {
		// The tag line is written even for an empty list, so every call leaves a section header.
		_builder.Append(tag).Append(NEWLINE);
		for( int i = 0; i < profilerData.Count; ++i ) {
			_builder.Append(profilerData[i].ToCSV()).Append(NEWLINE);
		}
	}

	public void AddData(string tag, List<TimeValuePair<float>> profilerData) {
		_builder.Append(tag).Append(NEWLINE);
		for( int i = 0; i < profilerData.Count; ++i ) {
			_builder.Append(profilerData[i].ToCSV()).Append(NEWLINE);
		}
	}

	public void AddData(string tag, List<TimeValuePair<string>> profilerData) {
		_builder.Append(tag).Append(NEWLINE);
		for( int i = 0; i < profilerData.Count; ++i ) {
			_builder.Append(profilerData[i].ToCSV()).Append(NEWLINE);
		}
	}

	public string Convert() {
		return _builder.ToString();
	}
}
