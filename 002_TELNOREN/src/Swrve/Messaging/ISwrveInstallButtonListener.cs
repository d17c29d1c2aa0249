using UnityEngine;
using UnityEngine.UI;

namespace Swrve.Messaging {
  /// <summary>
  /// A callback for install button clicks that are handled by the SDK default google play, amazon store, iTunes store behaviour.
  /// </summary>
   public interface ISwrveInstallButtonListener {

    /// <summary>
    /// Called when an install button is clicked. In-App Message is dismissed before this is called.
    /// </summary>
    /// <param name="gameAppStoreUrl">
    /// The game URL that you would normally navigate to.
    /// </param>
    /// <returns>Indicate whether the default behaviour for an install button should now occur (an attempt to open the game appstore url).</returns>
    bool OnAction(string gameAppStoreUrl);
   }
}
