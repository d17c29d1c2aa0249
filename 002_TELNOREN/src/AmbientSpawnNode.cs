/*
 * Scene component holding a starting animation and a locator string; NodeId is its hash code, and
 * setup and teardown do nothing.
 */
using UnityEngine;

public class AmbientSpawnNode : MonoBehaviour {
        
	public AnimationAction initialAnimation;
	public string NodeLocator;

	public int NodeId {
		get {
			return this.GetHashCode();
		}
	}

	public void Setup( RalveRen app, string character ) {}
	public void Teardown() {}
}
