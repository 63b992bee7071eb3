/*
 * Tournaments cached by long ID, also listing the cached ones.
 */
using System.Collections.Generic;

namespace Renratix.Sauron.TeamPlay
{
	public interface ITournamentFactory : ITeamPlayObjectFactory<long, Tournament, object>
	{
		IEnumerable<Tournament> CachedTournaments { get; }
	}
}
