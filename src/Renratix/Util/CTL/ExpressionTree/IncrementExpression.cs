namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// "++x"/"--x" give the new value, "x++"/"x--" the old one; both store the new value.
	/// </summary>
	public class IncrementExpression : TypedExpression<double> {
		private readonly IEvaluatorExpression<double> target;
		private readonly int delta;
		private readonly bool postfix;

		public IncrementExpression(IEvaluatorExpression<double> target, int delta, bool postfix) {
			this.target = target;
			this.delta = delta;
			this.postfix = postfix;
		}

		public override bool IsConstant {
			get { return false; }
		}

		public override double GetValue(ref EvaluatorVariables variables) {
			double old = target.GetValue(ref variables);
			((IEvaluatorAssignee)target).Assign(old + delta, ref variables);
			return postfix ? old : old + delta;
		}
	}
}
