// Stand-in for UnityEngine.UI.Outline: a Shadow drawn on every side; holds its settings only.
namespace UnityEngine.UI
{
	public class Outline : Shadow
	{
	}
}
