namespace Renratix.Saving
{
	/// <summary>
	/// Receives the serialized members of an object, one key at a time.
	/// </summary>
	public interface ISerializer
	{
		void AddObject(string key, object value);
	}
}
