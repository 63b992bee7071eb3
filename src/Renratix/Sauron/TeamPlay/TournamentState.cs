/*
 * Tournament stages, numbered from 0 (NotStarted) to 3 (Completed).
 */
namespace Renratix.Sauron.TeamPlay
{
	public enum TournamentState
	{
		NotStarted,
		Active,
		Completing,
		Completed
	}
}
