namespace Renratix.Util {
	/// <summary>
	/// A node of a parsed formula with a value of type T.
	/// </summary>
	public interface IEvaluatorExpression<T> : IEvaluatorExpression {
		new T GetValue(EvaluatorVariables variables);
		T GetValue(ref EvaluatorVariables variables);
	}
}
