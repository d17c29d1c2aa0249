/*
 * Finds the screen's aspect ratio once by matching width over height against each Ratio name of
 * the form r_W_H, caching the first within 0.05, or r_unknown if none match.
 */
using System;
using UnityEngine;

public class AspectRatio {

	public AspectRatio () { }

	private static Ratio _lastRatio = 0;

	public static Ratio GetAspectRatio()
	{
		if (_lastRatio == Ratio.r_unset)
		{
			_lastRatio = Ratio.r_unknown;
			
			float screenRatio = (float)Screen.width / (float)Screen.height;
			
			string[] parts = null;
			
			for (int i = (int)Ratio.r_3_2; i < (int)Ratio.r_unknown; ++i)
			{
				Ratio r = (Ratio)i;
				parts = r.ToString().Split(new char[]{'_'});
				if (parts.Length == 3)
				{
					// For 1920x1080 the screen gives 1.778, so r_16_9 matches.
					float cur = float.Parse(parts[1]) / float.Parse(parts[2]);

					if (Mathf.Abs(cur - screenRatio) < 0.05f)
					{
						_lastRatio = r;
							break;
					}
				}
			}
		}
		
		return _lastRatio;
	}

	public enum Ratio
	{
		r_unset,
		r_3_2,
		r_4_3,
		r_16_9,
		r_16_10,
		r_17_10,
		r_unknown

	}

}
