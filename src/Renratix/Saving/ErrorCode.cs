namespace Renratix.Saving
{
    /// <summary>
    /// Indicates an error in handling data.
    /// </summary>
	public enum ErrorCode
	{
        /// <summary>
        /// No error occurred.
        /// </summary>
		NoError,
        /// <summary>
        /// No data was provided.
        /// </summary>
        NoData,
        /// <summary>
        /// The data could not be comprehended e.g. because it was too short or in the wrong format.
        /// </summary>
        IncomprehensibleData,
        /// <summary>
        /// The checksum was missing or did not match the checksum of the provided data.
        /// </summary>
        BadChecksum,
        /// <summary>
        /// There was an error deserializing the data
        /// </summary>
        DeserializationError,
        /// <summary>
        /// The data was parsed and deserialized, but the contents were not valid in some way, e.g. there are missing parts
        /// or parts whose contents are not valid.
        /// </summary>
        ValidationError,
        /// <summary>
        /// The data came from a newer version of the app, and cannot be understood now.
        /// </summary>
        IncompatibleData,
        /// <summary>
        /// The data was recognized as coming from a version of Renratix before the save games were verified (UID),
        /// but it was encrypted with the old key. This indicates a cheat or forbidden modification of (presumably) player
        /// data in the save game.
        /// </summary>
        ForbiddenData,
        /// <summary>
        /// The wrong user has signed in, possibly because the save game was transferred to a different device and
        /// the user hasn't signed in with their account. This only happens for issues related to user accounts such
        /// as Facebook profiles.
        /// </summary>
        InvalidUser
	}

    /// <summary>
    /// Utilities for <see cref="ErrorCode"/> instances.
    /// </summary>
    public static class ErrorCodeExtensions
    {
        /// <summary>
        /// Gets a string that describes an error to the user.
        /// </summary>
        public static string ToUserFriendlyString(this ErrorCode code) {
            // This text is shown to players. Codes outside the enum fall back to "unknown error".
            switch (code) {
                case ErrorCode.NoError:               return "no error";
                case ErrorCode.NoData:                return "no data";
                case ErrorCode.IncomprehensibleData:  return "incomprehensible data";
                // A checksum mismatch is shown to players as corrupt data.
                case ErrorCode.BadChecksum:           return "corrupt data";
                case ErrorCode.DeserializationError:  return "deserialization error";
                case ErrorCode.ValidationError:       return "validation error";
                case ErrorCode.IncompatibleData:      return "data incompatible with this version";
                // Forbidden data is described only vaguely as bad data.
                case ErrorCode.ForbiddenData:         return "bad data";
                case ErrorCode.InvalidUser:           return "wrong user signed in";
                default:                              return "unknown error";
            }
        }
    }
}
