namespace Renratix.Saving
{
	/// <summary>
	/// Called synchronously during a save when the backing finds remote data that differs from the
	/// local data; the resolution decides what is kept.
	/// </summary>
	public delegate ConflictResolution ConflictHandler(string localData, string remoteData);
}
