namespace Renratix.Saving
{
	/// <summary>
	/// Sign-in errors. Native providers report them as codes 1 to 7; 0 means no error.
	/// </summary>
	public enum IdentityProviderError
	{
		ConfigurationError = 1,
		UserCanceled,
		NetworkError,
		UsageError,
		InternalError,
		AuthenticationError,
		InvalidStateError,
	}
}
