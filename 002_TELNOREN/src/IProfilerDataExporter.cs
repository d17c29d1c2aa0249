/// <summary>
/// Exporter that collects converters through AddData and then runs Export.
/// </summary>
public interface IProfilerDataExporter
{
	void AddData(IProfilerDataConverter data);

	void Export();
}
