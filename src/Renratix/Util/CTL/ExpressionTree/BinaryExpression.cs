/*
 * Applies a two-argument delegate to the values of two typed child nodes. Condensing first
 * condenses both children. It then folds the node into a ConstantExpression when the delegate is
 * marked constant and both children have become plain constants.
 */
using System;

namespace Renratix.Util.CTL.ExpressionTree {
	public class BinaryExpression<TArg1, TArg2, TResult> : TypedExpression<TResult> {
		private readonly Func<TArg1, TArg2, TResult> function;
		private IEvaluatorExpression<TArg1> argA;
		private IEvaluatorExpression<TArg2> argB;
		private readonly bool constant;

		public BinaryExpression(Func<TArg1, TArg2, TResult> function, IEvaluatorExpression<TArg1> argA, IEvaluatorExpression<TArg2> argB, bool constant) {
			this.function = function;
			this.argA = argA;
			this.argB = argB;
			this.constant = constant;
		}

		public override bool IsConstant {
			// With constant false the node is never folded, whatever its operands are.
			get { return constant && argA.IsConstant && argB.IsConstant; }
		}

		public override TResult GetValue(ref EvaluatorVariables variables) {
			// A is read into a local before B, so side effects in the operands, such as
			// assignments or increments, happen left to right.
			TArg1 a = argA.GetValue(ref variables);
			return function(a, argB.GetValue(ref variables));
		}

		public override IEvaluatorExpression Condense() {
			argA = (IEvaluatorExpression<TArg1>)argA.Condense();
			argB = (IEvaluatorExpression<TArg2>)argB.Condense();
			// The condensed children are stored back, so a node that is not folded still evaluates
			// the condensed subtrees.
			return Fold(argA, argB);
		}
	}
}
