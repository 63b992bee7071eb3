namespace Renratix.Sauron.TeamPlay
{
	public enum LocalPlayerRegistrationState
	{
		Unknown,
		NewPlayer,
		ExistingPlayer
	}
}
