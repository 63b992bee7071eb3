using System;

namespace Renratix.Sauron.TeamPlay
{
    /// <summary>
    /// An error that was created as an outcome of an operation on a TeamPlaySession.
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Construct an Error with the specified ErrorType
        /// </summary>
        public Error(ErrorType type)
        {
            // Detail and Exception stay null here.
            Type = type;
        }
        
        /// <summary>
        /// Construct an Error with the specified type and the specified details string.
        /// </summary>
        public Error(ErrorType type, string detail)
        {
            Type = type;
            Detail = detail;
        }

        /// <summary>
        /// Construct an Error from the details string, which will be parsed to determine the correct ErrorType.
        /// </summary>
        /// <param name="detail"></param>
        public Error(string detail)
        {
            Detail = detail;
            // Exact-match messages are compared with ==, so any change in wording or case falls
            // through to ServerError. Prefix messages use StartsWith because they carry a variable
            // suffix. The first matching branch wins.
            if (detail == "Database unavailable") { Type = ErrorType.DatabaseUnavailable; }
            else if (detail == "Data was truncated or malformed during processing") { Type = ErrorType.BadRequest; }
            else if (detail.StartsWith("Error parsing request:")) { Type = ErrorType.BadRequest; }
            else if (detail.StartsWith("Missing/error attributes:")) { Type = ErrorType.BadRequest; }
            else if (detail.StartsWith("Missing attributes:")) { Type = ErrorType.BadRequest; }
            else if (detail == "No response set") { Type = ErrorType.BadRequest; }
            else if (detail == "Tournaments not found") { Type = ErrorType.TournamentsNotFound; }
            else if (detail == "Tournament not found") { Type = ErrorType.TournamentsNotFound; }
            else if (detail == "Tournament not found during lookup") { Type = ErrorType.TournamentsNotFound; }
            else if (detail.StartsWith("Unexpected error processing request:")) { Type = ErrorType.BadRequest; }
            else if (detail == "Invalid playerKey") { Type = ErrorType.BadRequest; }
            else if (detail == "Player not found") { Type = ErrorType.PlayerNotFound; }
            else if (detail == "Player already exists") { Type = ErrorType.PlayerAlreadyExists; }
            else if (detail.StartsWith("Missing player attributes:")) { Type = ErrorType.BadRequest; }
            else if (detail == "Team Play unavailable") { Type = ErrorType.TeamPlayUnavailable; }
            else if (detail == "Tournament closed") { Type = ErrorType.TournamentClosed; }
            else if (detail == "Player already in tournament") { Type = ErrorType.PlayerAlreadyInTournament; }
            else if (detail == "Tournament is full") { Type = ErrorType.TournamentFull; }
            else if (detail == "Score not valid") { Type = ErrorType.BadRequest; }
            else if (detail == "Multiple active tournaments") { Type = ErrorType.BadRequest; }
            else if (detail == "No leagues in tournament") { Type = ErrorType.TournamentsNotFound; }
            else if (detail.StartsWith("League not found:")) { Type = ErrorType.TournamentsNotFound; }
            else if (detail == "No clanID could be found") { Type = ErrorType.BadRequest; }
            else if (detail.StartsWith("Duplicate social network ID")) { Type = ErrorType.DuplicateSocialNetworkID; }
            else { Type = ErrorType.ServerError; }
        }

        /// <summary>
        /// Construct an Error with the specified type, storing the given exception as the root cause.
        /// </summary>
        public Error(ErrorType type, Exception exception)
        {
            // Detail stays null, so ToString shows only the type and the exception.
            Type = type;
            Exception = exception;
        }

        /// <summary>
        /// The ErrorType that describes this error.
        /// </summary>
        public ErrorType Type { get; private set; }

        /// <summary>
        /// Any exception that may have prompted this Error to be created. May be null.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Any message describing this error in detail. May be null.
        /// </summary>
        public string Detail { get; private set; }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="Renratix.Sauron.TeamPlay.Error"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="Renratix.Sauron.TeamPlay.Error"/>.</returns>
        public override string ToString()
        {
            return string.Format("[Error: Type={0}, Exception={1}, Detail={2}]", Type, Exception, Detail);
        }
    }
}
