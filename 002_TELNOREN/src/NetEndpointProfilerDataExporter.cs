/*
 * Queues converters. On Export, it starts a coroutine on AppProxy.Instance that posts each
 * converter's Convert output, one at a time, as the profiler_data_json form field to the
 * configured server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

///Write profiler data to a network endpoint.
///
///Send data using a POST form.
public class NetEndpointProfilerDataExporter : IProfilerDataExporter {
	private string _remoteServer;
	private List<IProfilerDataConverter> _data;

	public NetEndpointProfilerDataExporter(string remoteServer) {
		_remoteServer = remoteServer;
		// Asserts here, at construction, so an empty server is reported before anything is sent.
		DebugUtils.Assert(!string.IsNullOrEmpty(_remoteServer));

		_data = new List<IProfilerDataConverter>();
	}

	public void AddData(IProfilerDataConverter data) {
		_data.Add(data);
	}

	public void Export() {
		AppProxy.Instance.StartCoroutine(Send());
	}

	IEnumerator Send() {
		for( int i = 0; i < _data.Count; ++i ) {
			WWWForm form = new WWWForm();
			form.AddField("profiler_data_json", _data[i].Convert());
			WWW www = new WWW(_remoteServer, form);
			// Yielding the WWW suspends the coroutine until that request finishes, so posts are
			// sequential, and an error on one is only logged while the rest still go out.
			yield return www;

			if( !string.IsNullOrEmpty(www.error)) {
				LoggingManager.LogError("SmokeTool: Error sending profiler data: " + www.error);
			}
		}
	}
}
