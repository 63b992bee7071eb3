/*
 * Evaluates an assignment: the value subtree is computed, converted to TTarget, stored through the
 * target node, and the converted value is returned as the result.
 */
namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// "a = b": stores b's value in the target and yields it.
	/// </summary>
	public class AssignmentExpression<TTarget, TValue> : TypedExpression<TTarget> {
		private readonly IEvaluatorAssignee target;
		private IEvaluatorExpression<TValue> value;

		public AssignmentExpression(IEvaluatorAssignee target, IEvaluatorExpression<TValue> value) {
			this.target = target;
			this.value = value;
		}

		public override bool IsConstant {
			get { return false; }
		}

		public override TTarget GetValue(ref EvaluatorVariables variables) {
			// Converting before Assign gives the target and the returned result the same
			// TTarget-typed object. A null value becomes default(TTarget) for value types.
			object result = ConvertValue(value.GetValue(ref variables), typeof(TTarget));
			target.Assign(result, ref variables);
			return (TTarget)result;
		}

		/// <summary>
		/// Only the value subtree is condensed. The node is never folded, since IsConstant is false
		/// and the store must happen at every evaluation.
		/// </summary>
		public override IEvaluatorExpression Condense() {
			value = (IEvaluatorExpression<TValue>)value.Condense();
			return this;
		}
	}
}
