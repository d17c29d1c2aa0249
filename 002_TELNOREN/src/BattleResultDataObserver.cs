/// <summary>
/// Observer told when universe points, hero points or acquired resources change. Resources are
/// passed as a long.
/// </summary>
public interface BattleResultDataObserver
{
	void OnUniversePointChanged(int universe);

	void OnHeroPointsChanged(int points);

	void OnResourcesAcquiredChanged(long resources);
}
