namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// A named variable, read from the evaluation context when it declares the name, else from the
	/// global table; unknown names give 0.
	/// </summary>
	public class VariableExpression : TypedExpression<double>, IEvaluatorAssignee {
		public VariableExpression(string variableName) {
			VariableName = variableName;
		}

		public string VariableName { get; private set; }

		public override bool IsConstant {
			get { return false; }
		}

		EvaluatorVariables Table(EvaluatorVariables variables) {
			return variables != null && variables.HasVariable(VariableName) ? variables : EvaluatorVariables.Instance;
		}

		public bool IsDefined(EvaluatorVariables variables) {
			return Table(variables).HasVariable(VariableName);
		}

		public override double GetValue(ref EvaluatorVariables variables) {
			return Table(variables).GetValue(VariableName, ref variables);
		}

		public bool IsAssignableFrom(IEvaluatorExpression value) {
			return value.GetReturnType() == typeof(double);
		}

		public void Assign(object value, ref EvaluatorVariables variables) {
			Table(variables).SetVariable(VariableName, (double)value);
		}
	}
}
