using UnityEngine;

/// <summary>
/// Marks an object the tutorial can point at; tutorial steps find it by highlightName.
/// </summary>
public class UIHighlight : MonoBehaviour
{
	public string highlightName;
}
