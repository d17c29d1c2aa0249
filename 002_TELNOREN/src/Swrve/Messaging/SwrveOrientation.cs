namespace Swrve.Messaging
{

  /// <summary>The display orientation of the in-app message.</summary>
  public enum SwrveOrientation {

    /// <summary>Portrait.</summary>
    Portrait,

    /// <summary>Landscape.</summary>
    Landscape,

    /// <summary>Both.</summary>
    Both
  }
}
