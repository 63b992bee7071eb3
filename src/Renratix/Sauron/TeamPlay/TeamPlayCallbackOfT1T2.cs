namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// Called with the two values of a team play request.
	/// </summary>
	public delegate void TeamPlayCallback<T1, T2>(Response<T1, T2> response, T1 value1, T2 value2);
}
