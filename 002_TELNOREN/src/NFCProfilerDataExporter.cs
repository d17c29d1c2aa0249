/*
 * Replays every queued converter into a PlainTextProfilerDataExporter aimed at a file under the
 * temporary cache path, then hands that path to RenderingInstrumentation.NFCSend.
 */
using UnityEngine;
using System.Collections.Generic;

public class NFCProfilerDataExporter : IProfilerDataExporter {
	private List<IProfilerDataConverter> _data;

	public NFCProfilerDataExporter() {
		_data = new List<IProfilerDataConverter>();
	}

	public void AddData(IProfilerDataConverter data) {
		_data.Add(data);
	}

	public void Export() {
		string tempFile = Application.temporaryCachePath + "tmp.txt";
		PlainTextProfilerDataExporter exporter = new PlainTextProfilerDataExporter(tempFile);
		for( int i = 0; i < _data.Count; ++i ) {
			exporter.AddData(_data[i]);
		}
		// The file must be fully written and closed here before its path is handed on.
		exporter.Export();

		RenderingInstrumentation.NFCSend(tempFile);
	}
}
