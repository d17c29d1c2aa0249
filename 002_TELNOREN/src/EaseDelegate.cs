/// <summary>
/// Signature for an easing function that takes four doubles, t, b, c and d, and returns a double.
/// </summary>
public delegate double EaseDelegate(double t, double b, double c, double d);
