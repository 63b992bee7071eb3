namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// "$name": a value the caller put in the evaluation context (SetContextValue), as a number.
	/// </summary>
	public class ContextValueExpression : TypedExpression<double> {
		private readonly string name;

		public ContextValueExpression(string token) {
			name = token.Substring(1);
		}

		public override bool IsConstant {
			get { return false; }
		}

		public override double GetValue(ref EvaluatorVariables variables) {
			if (variables == null) {
				return 0;
			}
			return (double)ConvertValue(variables.GetContextValue<object>(name), typeof(double));
		}
	}
}
