using UnityEngine;
using UnityEngine.UI;

namespace Swrve.Messaging {
  /// <summary>
  /// A callback for custom action button clicks.
  /// </summary>
  public interface ISwrveCustomButtonListener {

    /// <summary>
    /// Called when a message custom button is clicked allowing you to own the custom behaviour.
    /// </summary>
    /// <param name="customAction">
    /// The message custom action text. Apply your own custom behaviour on top of this.
    /// </param>
    void OnAction(string customAction);
  }
}
