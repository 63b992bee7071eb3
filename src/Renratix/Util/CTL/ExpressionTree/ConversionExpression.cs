/*
 * Wraps an untyped node so it can be used where an IEvaluatorExpression<T> is required, converting
 * its value with ConvertValue at each evaluation.
 */
namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// A cast "{T}": the operand's value converted to T (default(T) when it cannot be).
	/// </summary>
	public class ConversionExpression<T> : TypedExpression<T> {
		private IEvaluatorExpression argA;
		private readonly bool logErrors;

		public ConversionExpression(IEvaluatorExpression argA, bool logErrors) {
			this.argA = argA;
			this.logErrors = logErrors;
		}

		/// <summary>
		/// A node that already yields T is returned unchanged, so wrappers are not stacked.
		/// Wrappers made here never log failures.
		/// </summary>
		public static IEvaluatorExpression Convert(IEvaluatorExpression argA) {
			if (argA is IEvaluatorExpression<T>) {
				return argA;
			}
			return new ConversionExpression<T>(argA, false);
		}

		public override bool IsConstant {
			get { return argA.IsConstant; }
		}

		public override T GetValue(ref EvaluatorVariables variables) {
			object value = argA.GetValue(variables);
			try {
				return (T)ConvertValue(value, typeof(T));
			} catch (System.Exception e) {
				// Any conversion failure gives default(T) instead of an exception; for example,
				// "abc" to double gives 0.
				if (logErrors) Log.W("Cannot convert " + value + " to " + typeof(T) + ": " + e.Message);
				return default(T);
			}
		}

		public override IEvaluatorExpression Condense() {
			// Folds to a plain constant only when the operand condensed to a ConstantExpression.
			argA = argA.Condense();
			return Fold(argA);
		}
	}
}
