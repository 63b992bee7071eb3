/*
 * Describes how a save conflict is settled: cancel, keep local, take remote, or use supplied
 * replacement data. Each static property builds a fresh value with NewData null; only
 * ResolutionWithValue carries data.
 */
using System;

namespace Renratix.Saving
{
	public struct ConflictResolution
	{
		public static ConflictResolution CancelResolution
		{
			get
			{
				return new ConflictResolution
				{
					Type = ConflictResolutionType.Cancel,
					NewData = null,
				};
			}
		}
		public static ConflictResolution LocalResolution
		{
			get
			{
				return new ConflictResolution
				{
					Type = ConflictResolutionType.Local,
					NewData = null,
				};
			}
		}
		public static ConflictResolution RemoteResolution
		{
			get
			{
				return new ConflictResolution
				{
					Type = ConflictResolutionType.Remote,
					NewData = null,
				};
			}
		}
		public static ConflictResolution ResolutionWithValue(string value)
		{
			return new ConflictResolution
			{
				Type = ConflictResolutionType.NewData,
				NewData = value,
			};
		}
		public ConflictResolutionType Type;
		/// <summary>
		/// Set only for the NewData type.
		/// </summary>
		public string NewData;
	}
}
