/*
 * Tournament schedules cached by long ID, also listing all schedules.
 */
using System.Collections.Generic;

namespace Renratix.Sauron.TeamPlay
{
	public interface ITournamentScheduleFactory : ITeamPlayObjectFactory<long, TournamentSchedule, object>
	{
		IEnumerable<TournamentSchedule> AllTournamentSchedules { get; }
	}
}
