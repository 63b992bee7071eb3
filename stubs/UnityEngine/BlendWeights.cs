// Stand-in for UnityEngine.BlendWeights: the values Unity has.
namespace UnityEngine
{
	public enum BlendWeights
	{
		OneBone = 1,
		TwoBones = 2,
		FourBones = 4
	}
}
