/*
 * Fills a debug panel's labels from one node of a map prototype, looked up by node id: map id,
 * node name, XP, battle ids and the two loot table names.
 */
using UnityEngine;

public class MapNodeDebugPanelController : UIElement {

	static public readonly string UIKey = "mapNodeDebugScreen";

	public UILabel mapId;
	public UILabel nodeName;
	public UILabel nodeXP;
	public UILabel[] nodeBattles;
	public UILabel nodeCaptureLootTable;
	public UILabel nodeResturationLootTable;

	public void Populate(MapPrototype mapProto, string nodeId) {
		MapNode node = mapProto.Nodes[nodeId];

		mapId.text = mapProto.ProtoID;
		nodeName.text = nodeId;
		nodeXP.text = node.XP.ToString();
		// Each battle id goes into the label at the same index, so nodeBattles needs at least as
		// many labels as the node has battles.
		for (int i = 0; i < node.Battles.Length; i++) {
			string battleId = node.Battles[i];
			nodeBattles[i].text = battleId;
		}

		nodeCaptureLootTable.text = node.CaptureLootTable;
		nodeResturationLootTable.text = node.RestorationLootTable;
	}
}
