// Stand-in for UnityEngine.SocialPlatforms.IScore: one leaderboard entry.
namespace UnityEngine.SocialPlatforms
{
	public interface IScore
	{
		long value { get; }
	}
}
