/*
 * Reasons a team play request can fail, from server and tournament conditions to network problems.
 */
namespace Renratix.Sauron.TeamPlay
{
	public enum ErrorType
	{
		DatabaseUnavailable,
		BadRequest,
		TournamentsNotFound,
		PlayerNotFound,
		PlayerAlreadyExists,
		TeamPlayUnavailable,
		TournamentClosed,
		PlayerAlreadyInTournament,
		TournamentFull,
		DuplicateSocialNetworkID,
		ServerError,
		Disabled,
		NetworkError,
		BadResponse
	}
}
