/*
 * Applies a one-argument delegate to the value of a typed child node. Condensing condenses the
 * child. It folds into a ConstantExpression when the delegate is marked constant and the child
 * condensed to a plain constant.
 */
using System;

namespace Renratix.Util.CTL.ExpressionTree {
	public class UnaryExpression<TArg, TResult> : TypedExpression<TResult> {
		private readonly Func<TArg, TResult> function;
		private IEvaluatorExpression<TArg> argA;
		private readonly bool constant;

		public UnaryExpression(Func<TArg, TResult> function, IEvaluatorExpression<TArg> argA, bool constant) {
			this.function = function;
			this.argA = argA;
			this.constant = constant;
		}

		public override bool IsConstant {
			// With constant false the node is never folded, whatever its operand is.
			get { return constant && argA.IsConstant; }
		}

		public override TResult GetValue(ref EvaluatorVariables variables) {
			return function(argA.GetValue(ref variables));
		}

		public override IEvaluatorExpression Condense() {
			// The child is stored back, so the condensed subtree is used even when no fold
			// happens.
			argA = (IEvaluatorExpression<TArg>)argA.Condense();
			return Fold(argA);
		}
	}
}
