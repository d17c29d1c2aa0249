/*
 * Collects converters and, on Export, writes each one's Convert output followed by a line break to
 * the file given at construction, replacing any earlier contents.
 */
using UnityEngine;
using System.Text;
using System.IO;
using System.Collections.Generic;

///Writes profiler data to a file
public class PlainTextProfilerDataExporter : IProfilerDataExporter {
	private string _filePath;
	private List<IProfilerDataConverter> _data;

	public PlainTextProfilerDataExporter(string filePath) {
		_filePath = filePath;
		_data = new List<IProfilerDataConverter>();
	}

	public void AddData(IProfilerDataConverter data) {
		_data.Add(data);
	}

	public void Export() {
		StreamWriter sw = new StreamWriter(_filePath);

		for( int i = 0; i < _data.Count; ++i ) {		
			sw.WriteLine(_data[i].Convert());
		}

		sw.Close();
	}
}
