using UnityEngine;
using UnityEngine.UI;

namespace Swrve.Messaging
{
  /// <summary>
  /// A callback for the various in-app message display states.
  /// </summary>
  public interface ISwrveMessageListener
  {

    /// <summary>
    /// Called when the in-app message is shown fully.
    /// </summary>
    /// <param name="format">
    /// The <see cref="SwrveMessageFormat"/> that was shown.
    /// </param>
    void OnShow(SwrveMessageFormat format);

    /// <summary>
    /// Called when the in-app message begins to show.
    /// </summary>
    /// <param name="format">
    /// The <see cref="SwrveMessageFormat"/> that is beginning to show.
    /// </param>
    void OnShowing(SwrveMessageFormat format);

    /// <summary>
    /// Called when the in-app message is dismissed.
    /// </summary>
    /// <param name="format">
    /// The <see cref="SwrveMessageFormat"/> that was dismissed.
    /// </param>
    void OnDismiss(SwrveMessageFormat format);
  }
}
