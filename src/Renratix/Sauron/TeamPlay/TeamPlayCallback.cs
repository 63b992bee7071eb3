namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// Called when a team play request with no value finishes; the response carries any error.
	/// </summary>
	public delegate void TeamPlayCallback(Response response);
}
