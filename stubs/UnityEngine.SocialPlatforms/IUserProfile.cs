// Stand-in for UnityEngine.SocialPlatforms.IUserProfile: a player's public profile.
namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
	}
}
