namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// An integral constant kept obfuscated in memory; it is never folded into a plain constant.
	/// </summary>
	public class SecureConstantExpression : TypedExpression<double> {
		private readonly SecureValue value;

		public SecureConstantExpression(int value) {
			this.value = new SecureValue(value);
		}

		public override bool IsConstant {
			get { return true; }
		}

		public override double GetValue(ref EvaluatorVariables variables) {
			return (int)value;
		}
	}
}
