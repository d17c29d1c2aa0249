using System;
using UnityEngine;
using UnityEngine.UI;

namespace Swrve.Messaging
{
  /// <summary>
  /// A message in-app message/campaign.
  /// </summary>
  public interface ISwrveMessageAnimator
  {

    /// <summary>
    /// Called before the message is displayed to set the inital animation state.
    /// If this does not get called before AnimateMessage then there is nothing to animate from.
    /// </summary>
    /// <exception cref="System.Exception">Throws exception if the animation cannot initiliaze.</exception>
    void InitMessage(SwrveMessageFormat format);

    /// <summary>
    /// Called when the message is shown to the user as an animate show or dismiss step.
    /// </summary>
    /// <exception cref="System.Exception">Throws exception if the animation cannot be played.</exception>
    void AnimateMessage(SwrveMessageFormat format);

    /// <summary>
    /// Called when a button is shown to the user as an animated step.
    /// </summary>
    /// <exception cref="System.Exception">Throws exception if the animation cannot be played.</exception>
    void AnimateButton(SwrveButton button);

    /// <summary>
    /// Called when a button is pressed.
    /// </summary>
    /// <exception cref="System.Exception">Throws exception if the animation cannot be played.</exception>
    void AnimateButtonPressed(SwrveButton button);

    /// <summary>
    /// Returns true if an animation has been set for moving the <see cref="SwrveMessage"/> out of view (dismissed by user touching outside of message area). The SDK will call Destroy at completion of any animation by default if this returns true.
    /// </summary>
    /// <param name="format">
    /// A <see cref="SwrveMessageFormat"/>
    /// </param>
    /// <returns>true if an animation has been set for moving the <see cref="SwrveMessage"/> out of view (dismissed).</returns>
    bool IsMessageDismissed(SwrveMessageFormat format);
  }
}
