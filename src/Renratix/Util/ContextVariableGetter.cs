namespace Renratix.Util {
	/// <summary>
	/// Reads a variable's value from the context the evaluation runs in.
	/// </summary>
	public delegate double ContextVariableGetter(ref EvaluatorVariables context);
}
