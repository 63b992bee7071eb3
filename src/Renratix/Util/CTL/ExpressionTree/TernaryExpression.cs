/*
 * Applies a three-argument delegate to three typed child nodes, evaluated in order A, B, C.
 * Condensing condenses all three children. It folds into a ConstantExpression when the delegate is
 * marked constant and each condensed child is a plain constant.
 */
using System;

namespace Renratix.Util.CTL.ExpressionTree {
	public class TernaryExpression<TArg1, TArg2, TArg3, TResult> : TypedExpression<TResult> {
		private readonly Func<TArg1, TArg2, TArg3, TResult> function;
		private IEvaluatorExpression<TArg1> argA;
		private IEvaluatorExpression<TArg2> argB;
		private IEvaluatorExpression<TArg3> argC;
		private readonly bool constant;

		public TernaryExpression(Func<TArg1, TArg2, TArg3, TResult> function, IEvaluatorExpression<TArg1> argA, IEvaluatorExpression<TArg2> argB,
		                         IEvaluatorExpression<TArg3> argC, bool constant) {
			this.function = function;
			this.argA = argA;
			this.argB = argB;
			this.argC = argC;
			this.constant = constant;
		}

		public override bool IsConstant {
			// With constant false the node is never folded, whatever its operands are.
			get { return constant && argA.IsConstant && argB.IsConstant && argC.IsConstant; }
		}

		public override TResult GetValue(ref EvaluatorVariables variables) {
			// Reading into locals fixes the evaluation order as A, then B, then C.
			TArg1 a = argA.GetValue(ref variables);
			TArg2 b = argB.GetValue(ref variables);
			return function(a, b, argC.GetValue(ref variables));
		}

		public override IEvaluatorExpression Condense() {
			argA = (IEvaluatorExpression<TArg1>)argA.Condense();
			argB = (IEvaluatorExpression<TArg2>)argB.Condense();
			argC = (IEvaluatorExpression<TArg3>)argC.Condense();
			// The condensed children are stored back, so a node that is not folded still evaluates
			// the condensed subtrees.
			return Fold(argA, argB, argC);
		}
	}
}
