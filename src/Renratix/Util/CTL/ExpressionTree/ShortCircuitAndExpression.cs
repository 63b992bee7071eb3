/*
 * Logical AND on numeric truth values: nonzero counts as true, and the result is 1 or 0. argB is
 * evaluated only when argA is nonzero, so side effects in B can be skipped.
 */
namespace Renratix.Util.CTL.ExpressionTree {
	public class ShortCircuitAndExpression : TypedExpression<double> {
		private IEvaluatorExpression<double> argA;
		private IEvaluatorExpression<double> argB;

		public ShortCircuitAndExpression(IEvaluatorExpression<double> argA, IEvaluatorExpression<double> argB) {
			this.argA = argA;
			this.argB = argB;
		}

		public override bool IsConstant {
			get { return argA.IsConstant && argB.IsConstant; }
		}

		public override double GetValue(ref EvaluatorVariables variables) {
			// For example, 2 and 0.5 give 1, while 0 gives 0 without the right side being
			// evaluated.
			return argA.GetValue(ref variables) != 0 && argB.GetValue(ref variables) != 0 ? 1 : 0;
		}

		public override IEvaluatorExpression Condense() {
			argA = (IEvaluatorExpression<double>)argA.Condense();
			argB = (IEvaluatorExpression<double>)argB.Condense();
			// Folds only when both operands condensed to plain constants.
			return Fold(argA, argB);
		}
	}
}
