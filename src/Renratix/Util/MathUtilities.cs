using System;
using UnityEngine;

namespace Renratix.Util
{
	public static class MathUtilities
	{
		private static int[] factorials = new int[]{1, 1, 2, 6, 24, 120, 720, 5040, 40320, 362880, 3628800, 39916800, 479001600};
		
		public static bool IsPowerOfTwo(int i)
		{
			// Also returns true for 0 and for int.MinValue.
			return (i & (i - 1)) == 0;
		}
		
		/// <summary>
		/// Computes n!/(k!(n-k)!) by multiplying only the larger factorial's tail; e.g. n=5, k=2
		/// multiplies 4*5=20 and divides by 2! to get 10. The denominator uses a factorial table,
		/// so min(k, n-k) must be 0..12, and the product overflows int for large n.
		/// </summary>
		public static int Binomial(int n, int k)
		{
			int factorialToMultiplyNumerator = n - k;
			int numeratorEnd, denominator;
			if (k > factorialToMultiplyNumerator)
			{
				numeratorEnd = k + 1;
				denominator = Factorial(factorialToMultiplyNumerator);
			}
			else
			{
				numeratorEnd = factorialToMultiplyNumerator + 1;
				denominator = Factorial(k);
			}
			int numerator = 1;
			for (int i = numeratorEnd; i <= n; i++)
				numerator *= i;

			return numerator / denominator;
		}
		
		/**
		 * Returns 1 + ... + max - 1 + max
		 */
		public static int NaturalSum(int max)
		{
			// Overflows int once max exceeds about 46340.
			return (max * (max + 1)) / 2;
		}
		
		/**
		 * Returns min + ... + max - 1 + max
		 */
		public static int NaturalSum(int min, int max)
		{
			return NaturalSum(max) - NaturalSum(min - 1);
		}
		
		/**
		 * Returns min + (min + (1 * step)) + (min + (2 * step)) + ... + (min + (stepCount - 1 * step)) + (min + (stepCount * step))
		 */
		public static int Sum(int min, int stepCount, int step)
		{
			if (stepCount <= 0)
				return min;

			// Arithmetic series: (2*min + stepCount*step)*(stepCount+1)/2; e.g. min 3, stepCount
			// 2, step 4 gives (6+8)*3/2 = 21 = 3+7+11.
			return (((min << 1) + stepCount * step) * (stepCount + 1)) >> 1;
		}
		
		public static int TriangleNumberIndex(int n)
		{
			// Inverse of NaturalSum, rounded down: n=6 gives 3, n=9 gives 3.
			return (int) ((Mathf.Sqrt(1 + 8 * n) - 1) / 2);
		}
		
		public static int Factorial(int n)
		{
			// Only 0..12 are in the table; 13! does not fit in an int, and other values throw.
			return factorials[n];
		}

		public static double RoundMultiple(double m, double divisorAndMultiplicand)
		{
			return Math.Round(m / divisorAndMultiplicand) * divisorAndMultiplicand;
		}

		// Returns a value that is between 0 and 1 inclusive
		public static float TweenTime(float currentTime, float tweeningPower)
		{
			// Ease-in-out: currentTime is expected in 0..1, and the halves meet at 0.5 when
			// currentTime is 0.5.
			currentTime = currentTime * 2;
			if (currentTime < 1) 
				return (0.5f * Mathf.Pow(currentTime, tweeningPower));
			return (0.5f*2-0.5f*Mathf.Pow(2-currentTime, tweeningPower));
		}
		
		/// <summary>
		/// Each polar draw yields two normals; the spare is cached here with NaN meaning none.
		/// </summary>
		private static float nextRandomNormal = float.NaN;
		public static float randomNormal
		{
			get
			{
				// Marsaglia polar method: http://en.wikipedia.org/wiki/Box%E2%80%93Muller_transform#Polar_form
				if (!float.IsNaN(nextRandomNormal))
				{
					float storedNextNormal = nextRandomNormal;
					nextRandomNormal = float.NaN;
					return storedNextNormal;
				}
				float firstSample, secondSample, s;
				do
				{
					firstSample = 2 * UnityEngine.Random.value - 1;
					secondSample = 2 * UnityEngine.Random.value - 1;
					s = firstSample * firstSample + secondSample * secondSample;
				} while (s >= 1 || s == 0);
				float multiplicand = Mathf.Sqrt(-2 * Mathf.Log(s) / s);
				nextRandomNormal = secondSample * multiplicand;
				
				return firstSample * multiplicand;
			}
		}
		
		// Stolen from Apache Commons Math
		public static double Gamma(double x) 
		{
			if (x <= 0.0)
				return double.NaN;

			// Near zero, Gamma(x) is approximately 1/(x(1+gamma*x)), where gamma is the
			// Euler-Mascheroni constant.
			if (x < 0.001) return 1.0 / (x * (1.0 + 0.5772156649015329 * x));
			if (x < 12.0)
			{
				double y = x;
				int n = 0;
				bool argument_lt_1 = (y < 1.0);

				// Convert the argument into a number in [1,2].
				if (argument_lt_1)
				{
					++y;
				}
				else
				{
					n = (int)Math.Floor(y) - 1;  // will use n later
					y -= n;
				}

				double[] p =
				{
					-1.716185138865495,
					24.76565080557592,
					-379.80425647094563,
					629.3311553128184,
					866.9662027904133,
					-31451.272968848367,
					-36144.413418691176,
					66456.14382024054
				};
				double[] q =
				{
					-30.840230011973897,
					315.35062697960416,
					-1015.1563674902192,
					-3107.771671572311,
					22538.11842098015,
					4755.846277527881,
					-134659.9598649693,
					-115132.25967555348
				};

				double num = 0.0;
				double den = 1.0;
				int i;

				
				double z = y - 1;
				for (i = 0; i < 8; i++)
				{
					num = (num + p[i]) * z;
					den = den * z + q[i];
				}
				double result = num / den + 1.0;

				// Apply correction if argument was not initially in [1,2].
				if (argument_lt_1)
				{
					// Which implies that x_adj is > 1
					result /= (y - 1);
				}
				else
				{
					// Which implies that x_adj is now in the right range [1,2] and n is the number of steps we had to make
					for (i = 0; i < n; i++)
						result *= y++;
				}

				return result;
			}
			// Above this, Gamma exceeds the double range.
			if (x > 171.624)
				return double.PositiveInfinity;

			return Math.Exp(LogGamma(x));

		}
		
		// Stolen from Apache Commons Math
		public static double LogGamma(double x) 
		{
			if (x <= 0.0)
				return double.NaN;

			if (x < 12.0)
			{
				// Below 12, falls back to Gamma; Gamma calls LogGamma only for x of at least 12,
				// so the two never recurse into each other.
				return Math.Log(Math.Abs(Gamma(x)));
			}

			double[] coefficients =
			{
				0.08333333333333333,
				-0.002777777777777778,
				0.0007936507936507937,
				-0.0005952380952380953,
				0.0008417508417508417,
				-0.0019175269175269176,
				0.00641025641025641,
				-0.029550653594771242
			};

			double invX = 1.0 / (x * x);

			double sum = coefficients[7];
			for (int i = 6; i >= 0; i--)
			{
				sum *= invX;
				sum += coefficients[i];
			}
			double series = sum / x;

			double halfLog2Pi = 0.9189385332046728;

			double result = (x - 0.5) * Math.Log(x) - x + halfLog2Pi + series;
			return result;
		}
		
		//X = (−b ± √(b^2 − 4ac)) / (2a)
		//returns the number of roots - solutions where the parabola crosses y = 0.
		//1 means that the discriminant is 0 - the parabola crosses y = 0 once 
		public static int FindQuadraticRoots(float a, float b, float c, out float r1, out float r2)
		{
			float discriminant = b * b - 4 * a * c;
			
			// If we're very close to 0, treat it as exactly 0.
			if (Mathf.Approximately(discriminant, 0))
			{
				discriminant = 0;
			}
			
			//for example, y = x^2 + 1.  No roots.
			if (discriminant < 0)
			{
				r1 = float.NaN; 
				r2 = float.NaN;
				return 0;
			}
			
			float sqrt = Mathf.Sqrt(discriminant);
			// a must be nonzero; with a = 0 the roots come out infinite or NaN.
			float denominator = 2 * a;
			
			r1 = (-b - sqrt) / denominator;
			r2 = (-b + sqrt) / denominator;
			
			//order them from low to high.
			if (r1 > r2) 
			{
				float temp = r2;
				
				r2 = r1;
				r1 = temp;
			}
			
			return discriminant == 0 ? 1 : 2;
		}
	}
}
