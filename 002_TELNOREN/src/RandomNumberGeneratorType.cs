/// <summary>
/// The random sources RandomNumberGeneratorFactory can build.
/// </summary>
public enum RandomNumberGeneratorType
{
	System,
	Unity,
	/// <summary>
	/// Returns its seed on every draw; for tests.
	/// </summary>
	Static,
	MersenneTwister
}
