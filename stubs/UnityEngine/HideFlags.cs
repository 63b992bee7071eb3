// Stand-in for UnityEngine.HideFlags: editor visibility flags, held and ignored.
namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		DontSave = 52
	}
}
