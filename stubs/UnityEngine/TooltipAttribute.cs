// Stand-in for UnityEngine.TooltipAttribute: an editor hint, no effect here.
namespace UnityEngine
{
	public sealed class TooltipAttribute : PropertyAttribute
	{
		public TooltipAttribute(string tooltip)
		{
		}
	}
}
