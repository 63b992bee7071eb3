/*
 * Clans cached by ulong ID, with an untyped fetch hint.
 */
namespace Renratix.Sauron.TeamPlay
{
	public interface IClanFactory : ITeamPlayObjectFactory<ulong, Clan, object>
	{
	}
}
