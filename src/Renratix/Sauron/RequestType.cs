namespace Renratix.Sauron
{
	/// <summary>
	/// The kind of request the parameters are written for. A session control request is the
	/// connection: it sends the device ids and the push token and asks for the app config.
	/// </summary>
	public enum RequestType
	{
		Connection,
		SessionControl = Connection,
		ContentList,
		GameDataTransfer
	}
}
