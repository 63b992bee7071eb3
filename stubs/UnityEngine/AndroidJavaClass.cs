// Stand-in for UnityEngine.AndroidJavaClass: a Java class by name whose static calls AndroidDevice answers.
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
