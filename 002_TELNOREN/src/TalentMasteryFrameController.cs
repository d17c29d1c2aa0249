/*
 * Resizes a frame widget to the height passed to Setup.
 */
using UnityEngine;

public class TalentMasteryFrameController : MonoBehaviour {

	public UIWidget frame;
	public int badgeHeight;

	public TalentMasteryFrameController () {
	}

	public void Setup(int height) {
		this.frame.height = height;
	}
}
