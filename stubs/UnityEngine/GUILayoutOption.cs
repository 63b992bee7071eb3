// Stand-in for UnityEngine.GUILayoutOption: a layout option, which nothing lays out.
namespace UnityEngine
{
	public class GUILayoutOption
	{
	}
}
