namespace Renratix.Saving
{
	/// <summary>
	/// How a save conflict is settled: give up, keep the local data, take the remote data, or use
	/// the new data carried by the resolution.
	/// </summary>
	public enum ConflictResolutionType
	{
		Cancel,
		Local,
		Remote,
		NewData,
	}
}
