/*
 * Selects between two typed branches by a numeric condition, where nonzero means true. Only the
 * chosen branch is evaluated, so side effects in the other branch do not happen.
 */
namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// "a ? b : c": only the chosen branch is evaluated.
	/// </summary>
	public class ShortCircuitConditionalExpression<T> : TypedExpression<T> {
		private IEvaluatorExpression<double> condition;
		private IEvaluatorExpression<T> trueCase;
		private IEvaluatorExpression<T> falseCase;

		public ShortCircuitConditionalExpression(IEvaluatorExpression<double> condition, IEvaluatorExpression<T> trueCase, IEvaluatorExpression<T> falseCase) {
			this.condition = condition;
			this.trueCase = trueCase;
			this.falseCase = falseCase;
		}

		public override bool IsConstant {
			// The node is constant only when the condition and both branches are constant, even
			// though one branch goes unused.
			get { return condition.IsConstant && trueCase.IsConstant && falseCase.IsConstant; }
		}

		public override T GetValue(ref EvaluatorVariables variables) {
			// For example, a condition of 0.0 evaluates only falseCase, while -1 counts as true.
			return condition.GetValue(ref variables) != 0 ? trueCase.GetValue(ref variables) : falseCase.GetValue(ref variables);
		}

		public override IEvaluatorExpression Condense() {
			condition = (IEvaluatorExpression<double>)condition.Condense();
			trueCase = (IEvaluatorExpression<T>)trueCase.Condense();
			falseCase = (IEvaluatorExpression<T>)falseCase.Condense();
			// All three parts must be plain constants after condensing, so a constant condition
			// alone does not remove the unused branch.
			return Fold(condition, trueCase, falseCase);
		}
	}
}
