// Stand-in for UnityEngine.EventType: the GUI event kinds the code tests, numbered as in Unity.
namespace UnityEngine
{
	public enum EventType
	{
		Repaint = 7,
		Layout = 8
	}
}
