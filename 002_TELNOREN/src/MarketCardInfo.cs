/*
 * Calls an empty character update once when the component starts.
 */
using UnityEngine;

public class MarketCardInfo : MonoBehaviour
{
	public UI3DObject objectViewport;
	
	private void UpdateCardCharacter() {
	}

	protected void Start() {
		UpdateCardCharacter();
	}
}
