/*
 * Returns a fixed value whatever the variables hold. Fold produces nodes of this type, and it
 * counts only this type as a plain constant operand.
 */
namespace Renratix.Util.CTL.ExpressionTree {
	public class ConstantExpression<T> : TypedExpression<T> {
		private readonly T value;

		public ConstantExpression(T value) {
			this.value = value;
		}

		public override bool IsConstant {
			get { return true; }
		}

		public override T GetValue(ref EvaluatorVariables variables) {
			return value;
		}
	}
}
