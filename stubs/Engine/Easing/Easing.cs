// Stand-in for the easing-equation helpers the game calls (global static classes Quad and Cubic):
// the ease-out curves over time t from start value b by change c in duration d.

public static class Quad
{
	/// <summary>Quadratic ease-out: fast at first, slowing to a stop at t = d.</summary>
	public static double EaseOut(double t, double b, double c, double d = 1.0)
	{
		double p = t / d;
		return -c * p * (p - 2.0) + b;
	}
}

public static class Cubic
{
	/// <summary>Cubic ease-out: like Quad but with a sharper slow-down at the end.</summary>
	public static double EaseOut(double t, double b, double c, double d = 1.0)
	{
		double p = t / d - 1.0;
		return c * (p * p * p + 1.0) + b;
	}
}
