// Stand-in for UnityEngine.Random: a xorshift128 generator, seeded by InitState (else by the clock).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static readonly object s_Lock = new object();
		static uint s_X, s_Y, s_Z, s_W;

		static Random()
		{
			InitState(Environment.TickCount);
		}

		public static void InitState(int seed)
		{
			lock (s_Lock)
			{
				s_X = (uint)seed;
				s_Y = s_X * 1812433253u + 1u;
				s_Z = s_Y * 1812433253u + 1u;
				s_W = s_Z * 1812433253u + 1u;
			}
		}

		static uint Next()
		{
			lock (s_Lock)
			{
				uint t = s_X ^ (s_X << 11);
				s_X = s_Y;
				s_Y = s_Z;
				s_Z = s_W;
				s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
				return s_W;
			}
		}

		// Between 0 and 1, both included.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		// min included, max excluded; min when the range is empty.
		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return (int)(min + Next() % ((long)max - min));
		}
	}
}
