/*
 * Builds a tree of map nodes starting at the map's root. A node's children are the Dependencies
 * entries whose dependency list contains that node's id. One dictionary is shared through the
 * whole build, so a node reached from several parents is the same object under each.
 */
using System;
using System.Collections.Generic;

internal class MapTreeNode
{
  public List<MapTreeNode> childNodes = new List<MapTreeNode>();
  public MapPrototype map;
  public string nodeId;

	public static MapTreeNode CreateFromMap(MapPrototype map)
	{
		MapTreeNode node;
		Dictionary<string, MapTreeNode> tree = new Dictionary<string, MapTreeNode>();

		node = new MapTreeNode();
		node.map = map;
		node.nodeId = map.RootNode;
		tree.Add(node.nodeId, node);
		BuildNodes(map, node, tree);
		return node;
	}

	private static void BuildNodes(MapPrototype map, MapTreeNode currentNode, Dictionary<string, MapTreeNode> tree)
	{
		foreach (KeyValuePair<string, MapNodeDependency> pair in map.Dependencies)
		{
			MapNodeDependency dependency = pair.Value;

			// For example, an entry keyed "b" with dependencies ["a"] makes b a child of a, and
			// b's own children are then found by the recursive call.
			if (Array.IndexOf(dependency.Dependencies, currentNode.nodeId) >= 0)
			{
				MapTreeNode newNode;
				if (!tree.TryGetValue(pair.Key, out newNode))
				{
					newNode = new MapTreeNode();
					newNode.map = map;
					newNode.nodeId = pair.Key;
					tree.Add(pair.Key, newNode);
				}
				currentNode.childNodes.Add(newNode);
				BuildNodes(map, newNode, tree);
			}
		}
	}
}
