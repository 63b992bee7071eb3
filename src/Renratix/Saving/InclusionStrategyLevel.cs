namespace Renratix.Saving
{
	/// <summary>
	/// Which members of a type the reflection serializer takes: All fields and auto-properties,
	/// only Public ones, or None but those marked [Serialize].
	/// </summary>
	public enum InclusionStrategyLevel
	{
		All,
		Public,
		None,
	}
}
