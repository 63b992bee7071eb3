/*
 * Chooses between a variable and a fallback at each evaluation. The fallback is evaluated only
 * when neither the context nor the global table defines the variable.
 */
namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// "a ?? b": the variable's value when it is defined, else b.
	/// </summary>
	public class NullCoalescingExpression : TypedExpression<double> {
		private readonly VariableExpression variable;
		private IEvaluatorExpression<double> fallback;

		public NullCoalescingExpression(VariableExpression variable, IEvaluatorExpression<double> fallback) {
			this.variable = variable;
			this.fallback = fallback;
		}

		public override bool IsConstant {
			get { return false; }
		}

		public override double GetValue(ref EvaluatorVariables variables) {
			// IsDefined uses the same table choice as reading, so a name defined in the context
			// takes precedence over the global table.
			return variable.IsDefined(variables) ? variable.GetValue(ref variables) : fallback.GetValue(ref variables);
		}

		public override IEvaluatorExpression Condense() {
			// Only the fallback is condensed. The node itself is never folded because the variable
			// can change between evaluations.
			fallback = (IEvaluatorExpression<double>)fallback.Condense();
			return this;
		}
	}
}
