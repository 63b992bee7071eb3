// Stand-in for UnityEngine.TouchScreenKeyboardType: the kind of on-screen keyboard.
namespace UnityEngine
{
	public enum TouchScreenKeyboardType
	{
		Default = 0,
		ASCIICapable = 1
	}
}
