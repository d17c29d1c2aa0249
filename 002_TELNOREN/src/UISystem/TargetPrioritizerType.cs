/*
 * Names the two ways of prioritizing targets: by depth or naively.
 */
namespace UISystem
{
	public enum TargetPrioritizerType
	{
		Depth,
		Naive
	}
}
