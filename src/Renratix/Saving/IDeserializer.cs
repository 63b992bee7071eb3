using System;

namespace Renratix.Saving
{
	/// <summary>
	/// Gives back the saved value of one member as the given type, or null when it was not saved.
	/// </summary>
	public interface IDeserializer
	{
		object Deserialize(string key, Type type);
	}
}
