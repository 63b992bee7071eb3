namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// Whether the server knows the local player; 0 until a check, login or register answers.
	/// </summary>
	public enum LocalPlayerRegistrationState
	{
		NewPlayer = 1,
		ExistingPlayer
	}
}
