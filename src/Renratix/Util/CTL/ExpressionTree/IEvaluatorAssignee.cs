namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// A node that can be the target of "=", "+=", "++" and the like.
	/// </summary>
	public interface IEvaluatorAssignee {
		bool IsAssignableFrom(IEvaluatorExpression value);
		void Assign(object value, ref EvaluatorVariables variables);
	}
}
