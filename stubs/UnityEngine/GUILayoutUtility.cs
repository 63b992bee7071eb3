// Stand-in for UnityEngine.GUILayoutUtility: reserves a rect of the asked size at the origin.
namespace UnityEngine
{
	public static class GUILayoutUtility
	{
		public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
		{
			return new Rect(0f, 0f, width, height);
		}
	}
}
