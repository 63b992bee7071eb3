// Stand-in for UnityEngine.AnimationEvent: a function name called at a time of a clip, with its parameters.
namespace UnityEngine
{
	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public float floatParameter;
		public int intParameter;
		public string stringParameter;
		public Object objectReferenceParameter;
	}
}
