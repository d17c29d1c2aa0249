using UnityEngine;
using UnityEngine.UI;

namespace Swrve.Messaging
{
  /// <summary>
  /// A callback for events triggered by the SwrveMessageController listeners.
  /// </summary>
  public interface ISwrveTriggeredMessageListener {

    /// <summary>
    /// Called when in-app message is triggered so that the display can occur after a delay for example.
    /// </summary>
    /// <param name="message">
    /// The <see cref="SwrveMessage"/> to be triggered.
    /// </param>
    void OnMessageTriggered(SwrveMessage message);

    /// <summary>
    /// Called when SwrveInputController detects that in-app message should dismiss
    /// </summary>
    void DismissCurrentMessage();
  }
}
