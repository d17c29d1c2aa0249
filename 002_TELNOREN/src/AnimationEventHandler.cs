/*
 * Forwards an animation event's string parameter up the hierarchy as an OnAnimationEvent message.
 */
using UnityEngine;


[RequireComponent(typeof(Animator))]
public class AnimationEventHandler : MonoBehaviour {

	void Action(AnimationEvent e) {
		string eventInfo = e.stringParameter;
		SendMessageUpwards("OnAnimationEvent", eventInfo, SendMessageOptions.DontRequireReceiver);
	}
}
