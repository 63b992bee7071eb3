using UnityEngine;
using System;

namespace Renratix.Util
{
	public static class Mathd
	{
		// Clamps a value between a minimum double and maximum double value.
		public static double Clamp(double value, double min, double max)
		{
			if (value < min)
				return min;
			else if (value > max)
				return max;
			
			return value;
		}
		
		// Clamps value between 0 and 1 and returns value.
		public static double Clamp01(double value)
		{
			if (value < 0.0) return 0.0;
			else if (value > 1.0) return 1.0;
			return value;
		}
		
		// Interpolates between from and to by t. t is clamped between 0 and 1.
		public static double Lerp(double from, double to, double t)
		{
			// Clamp between 0 and 1
			t = Clamp01(t);
			
			return ((to - from) * (t)) + from;
		}
		
		// Calculates the linear parameter t that produces the interpolant value within the range [from→to].
		public static double InverseLerp(double from, double to, double value)
		{
			return Clamp01((value - from) / (to - from));
		}

		// PingPongs the value t, so that it is never larger than length and never smaller than 0.
		public static double PingPong(double t, double length)
		{
			// Folds t into one period of 2*length; e.g. t=7, length=3 gives t=1, and t=5 gives
			// 6-5=1.
			double roundoff = Math.Floor(t / (length * 2.0));

			t -= roundoff * length * 2.0;

			if (t > length)
			{
				return length * 2.0 - t;
			}
			return t;
		}
		
		// Loops the value t, so that it is never larger than length and never smaller than 0.
		public static double Repeat(double t, double length)
		{	
			// Floor keeps the result in [0, length) for negative t too: t=-1, length=3 gives 2.
			double roundoff = Math.Floor(t / length);
			return t - roundoff * length;
		}
		
		// Returns d rounded to the nearest integer.
		public static int RoundToInt(double d)
		{
			// Math.Round rounds halves to even, so 2.5 gives 2.
			return (int)Math.Round(d);
		}
	}
}
