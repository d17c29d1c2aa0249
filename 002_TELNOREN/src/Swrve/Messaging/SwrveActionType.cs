namespace Swrve.Messaging
{

  /// <summary>The available action types to take when the in-app message is dismissed.</summary>
  public enum SwrveActionType
  {

    /// <summary>The user can install directly from the app store.</summary>
    Install,

    /// <summary>The in-app message was dismissed with a dismiss action e.g. X.</summary>
    Dismiss,

    /// <summary>A custom action.</summary>
    Custom
  }
}
