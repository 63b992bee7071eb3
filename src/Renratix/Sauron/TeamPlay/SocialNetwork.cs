namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// A social network a player links, sent as a byte; 0 ends a list.
	/// </summary>
	public enum SocialNetwork
	{
		GooglePlus = 1
	}
}
