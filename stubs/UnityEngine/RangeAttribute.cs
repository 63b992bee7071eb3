// Stand-in for UnityEngine.RangeAttribute: the bounds of a field, read back by the design console.
namespace UnityEngine
{
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}
}
