using System;
using System.Collections.Generic;
using Renratix.Util;

namespace Renratix.Saving
{
    /// <summary>
    /// A structure describing an error that occurred whenprocessing serialized data.
    /// </summary>
	public struct Error
	{
        /// <summary>
        /// The key into <see cref="UserInfo"/> for the user that was required.
        /// </summary>
		public const string RequiredUserKey = "requiredUser";
        /// <summary>
        /// The key into <see cref="UserInfo"/> for the version of a player profile or save game record that was actually found.
        /// </summary>
        public const string RecordVersionKey = "recordVersion";
        /// <summary>
        /// The key into <see cref="UserInfo"/> for the app version for this app.
        /// </summary>
        public const string AppVersionKey = "appVersion";
        /// <summary>
        /// The key into <see cref="UserInfo"/> for the exception that triggered an error, for errors such as <see cref="ErrorCode.DeserializationError"/>.
        /// </summary>
        public const string ExceptionKey = "exception";

		/// <summary>
		/// Describes which error occurred.
		/// </summary>
		public readonly ErrorCode Code;

		/// <summary>
		/// Any additional information that was specified when the error occurred. It is common for this dictionary
		/// to have <see cref="RequiredUserKey"/> or <see cref="RecordVersionKey"/> keys for some errors. This field can be null.
		/// </summary>
		public readonly Dictionary<string, object> UserInfo;

		/// <summary>
		/// Creates a new error with the given code and optional user info.
		/// </summary>
		public Error(ErrorCode code, Dictionary<string, object> userInfo = null)
		{
			// UserInfo may be null. Readers should use the Exception property or check for null.
			this.Code = code;
			this.UserInfo = userInfo;
		}

		/// <summary>
		/// Creates a new error with the given code and the specified exception as user info. If the exception is null, 
		/// the error user info will be null.
		/// </summary>
		public Error(ErrorCode code, Exception ex)
		{
			this.Code = code;
			// A null exception yields a null UserInfo rather than an empty dictionary.
			this.UserInfo = ex == null ? null : new Dictionary<string, object>() { { ExceptionKey, ex } };
		}

        /// <summary>
        /// Convenience property that returns an attached exception from <see cref="UserInfo"/>
        /// or null if it wasn't specified.
        /// </summary>
	    public Exception Exception {
	        get {
	            // Get is called with a null UserInfo whenever no user info was given.
	            return UserInfo.Get<Exception, string, object>(ExceptionKey, null);
	        }
	    }
	}
}
