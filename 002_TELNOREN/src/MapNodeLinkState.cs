/// <summary>
/// Link states between map nodes: hidden, locked, connecting and connected.
/// </summary>
public enum MapNodeLinkState
{
	Hidden,
	Locked,
	Connecting,
	Connected
}
