/// <summary>
/// The random source every battle roll draws from. RandomNumberGeneratorFactory builds the
/// implementations; the int Range excludes max, so Range(0, list.Count) is a valid index.
/// </summary>
public interface IRandomNumberGenerator
{
	/// <summary>
	/// Setting the seed restarts the sequence, so the same seed replays the same rolls.
	/// </summary>
	int Seed { get; set; }

	/// <summary>
	/// A non-negative int.
	/// </summary>
	int Rand { get; }

	/// <summary>
	/// A float in [0, 1).
	/// </summary>
	float RandFloat { get; }

	int Range(int min, int max);

	float Range(float min, float max);

	UnityEngine.Vector3 InsideUnitSphere { get; }

	UnityEngine.Vector3 OnUnitSphere { get; }

	UnityEngine.Vector2 InsideUnitCircle { get; }
}
