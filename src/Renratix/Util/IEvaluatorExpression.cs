using System;

namespace Renratix.Util {
	/// <summary>
	/// A node of a parsed formula whose value type is known only at run time.
	/// </summary>
	public interface IEvaluatorExpression {
		bool IsConstant { get; }
		Type GetReturnType();
		object GetValue(EvaluatorVariables variables);
		/// <summary>
		/// Folds constant subtrees; the result keeps this node's value type.
		/// </summary>
		IEvaluatorExpression Condense();
	}
}
