/*
 * Wraps an optional numeric condition read from JSON. An "evaluator" infix string is converted to
 * RPN, or a stored "_internal_rpn" string is reused, and the RPN is compiled into a function of
 * EvaluatorVariables. ToJSON writes back only the RPN form, and equality and hashing compare that
 * string.
 */
namespace Renratix.Util
{
	public class Conditional
	{
		public Conditional (JSONObject obj)
		{
			if (obj.ContainsKey("evaluator")) {
				var str = obj.GetString("evaluator");
				RPNExpression = ExpressionParser.ParseInfixToRPN (str);
			} else if (obj.ContainsKey ("_internal_rpn")) {
				RPNExpression = obj.GetString ("_internal_rpn");
			}

			if (!string.IsNullOrEmpty(RPNExpression)) {
				bool success;
				Expression = ExpressionParser.ParseRPNToFunction<double>(RPNExpression, out success, false);
			}
			else {
				Expression = null;
			}
		}

		public EvaluatorVariables ConditionalVariables { get; set; }
		public bool Evaluate() {
			if (Expression != null) {
				return NumberUtil.IsNonZero(Expression(ConditionalVariables));
			}
			// With no expression (neither key present, or an empty RPN string), the condition
			// counts as met.
			return true;
		}

		public JSONObject ToJSON(JSONObject obj = null) {
			if (obj == null) {
				obj = new JSONObject();
			}
			if (RPNExpression != null) {
				obj["_internal_rpn"] = RPNExpression;
			}
			return obj;
		}

		public override int GetHashCode ()
		{
			return (RPNExpression ?? "rpn").GetHashCode ();
		}

		public override bool Equals (object obj)
		{
			var rhs = obj as Conditional;
			return rhs != null && RPNExpression == rhs.RPNExpression;
		}

		private EvaluatorFunc<double> Expression;
		private string RPNExpression;
	}
}
