/*
 * Collects tagged profiler series of three element types, then Convert produces a string.
 */
using SmokeToolProfiling;
using System;
using System.Collections.Generic;

public interface IProfilerDataConverter
{
	void AddData(string tag, List<ProfilerData> profilerData);

	void AddData(string tag, List<TimeValuePair<float>> profilerData);

	void AddData(string tag, List<TimeValuePair<string>> profilerData);

	string Convert();
}
