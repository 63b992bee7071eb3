namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// Stands in for a formula that failed to parse as T: it always yields default(T).
	/// </summary>
	public class DefaultExpression<T> : TypedExpression<T> {
		public override bool IsConstant {
			get { return true; }
		}

		public override T GetValue(ref EvaluatorVariables variables) {
			return default(T);
		}
	}
}
