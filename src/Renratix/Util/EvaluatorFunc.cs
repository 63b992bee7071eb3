namespace Renratix.Util {
	/// <summary>
	/// A parsed formula reduced to its value getter; the argument is the context to evaluate in (may be null).
	/// </summary>
	public delegate T EvaluatorFunc<T>(EvaluatorVariables variables);
}
