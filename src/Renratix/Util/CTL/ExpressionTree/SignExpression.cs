namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// Applies a sign split off a token: +1 keeps the node itself, -1 negates its value.
	/// </summary>
	public static class SignExpression {
		public static IEvaluatorExpression WithSign(IEvaluatorExpression expression, int sign) {
			if (expression == null || sign >= 0) {
				return expression;
			}
			IEvaluatorExpression<double> value = (IEvaluatorExpression<double>)ConversionExpression<double>.Convert(expression);
			return new UnaryExpression<double, double>(a => -a, value, true);
		}
	}
}
