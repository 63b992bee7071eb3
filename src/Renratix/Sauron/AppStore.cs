namespace Renratix.Sauron
{
	/// <summary>
	/// The store the build is sold through; sent to the server by its lower-case name.
	/// </summary>
	public enum AppStore
	{
		Google,
		Amazon,
		Generic,
		Fuhu,
		Apple,
		Itunes
	}
}
