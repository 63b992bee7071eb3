namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// How a tournament adds up the scores a player sends; sent by the server as a byte.
	/// </summary>
	public enum TournamentScoringType
	{
		TotalScore,
		SessionBest,
		DailyBest,
		OverallBest
	}
}
