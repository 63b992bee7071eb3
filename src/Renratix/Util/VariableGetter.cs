namespace Renratix.Util {
	/// <summary>
	/// Reads a built-in variable's value at the time of evaluation.
	/// </summary>
	public delegate double VariableGetter();
}
