namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// Called with the value of a team play request. A cache hit passes a null response.
	/// </summary>
	public delegate void TeamPlayCallback<T>(Response<T> response, T value);
}
