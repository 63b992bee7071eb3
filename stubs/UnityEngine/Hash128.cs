// Stand-in for UnityEngine.Hash128: a 128-bit hash; the default one is not valid.
namespace UnityEngine
{
	public struct Hash128
	{
		ulong u64_0;
		ulong u64_1;

		public Hash128(ulong u64_0, ulong u64_1)
		{
			this.u64_0 = u64_0;
			this.u64_1 = u64_1;
		}

		public bool isValid { get { return u64_0 != 0 || u64_1 != 0; } }

		public override string ToString()
		{
			return u64_0.ToString("x16") + u64_1.ToString("x16");
		}
	}
}
