// Stand-in for UnityEngine.KeyCode: the keys the code asks about (Escape is the phone's back key).
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}
}
