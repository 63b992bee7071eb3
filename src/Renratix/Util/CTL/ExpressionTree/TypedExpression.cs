using System;
using System.Globalization;

namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// Common base of the tree nodes: the untyped members are answered through the typed GetValue.
	/// </summary>
	public abstract class TypedExpression<T> : IEvaluatorExpression<T> {
		public abstract bool IsConstant { get; }

		public Type GetReturnType() {
			return typeof(T);
		}

		public T GetValue(EvaluatorVariables variables) {
			return GetValue(ref variables);
		}

		public abstract T GetValue(ref EvaluatorVariables variables);

		object IEvaluatorExpression.GetValue(EvaluatorVariables variables) {
			return GetValue(ref variables);
		}

		public virtual IEvaluatorExpression Condense() {
			return this;
		}

		/// <summary>
		/// A constant node is folded into a plain constant only when all its (condensed) operands
		/// are plain constants, so a subtree holding a secure constant stays secure.
		/// </summary>
		protected IEvaluatorExpression Fold(params IEvaluatorExpression[] args) {
			if (!IsConstant) {
				return this;
			}
			foreach (IEvaluatorExpression arg in args) {
				if (!arg.GetType().IsGenericType || arg.GetType().GetGenericTypeDefinition() != typeof(ConstantExpression<>)) {
					return this;
				}
			}
			return new ConstantExpression<T>(GetValue(null));
		}

		/// <summary>
		/// Converts an evaluated value to the type a node or member needs; booleans count as 1 or 0.
		/// </summary>
		public static object ConvertValue(object value, Type type) {
			if (value == null) {
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type.IsInstanceOfType(value)) {
				return value;
			}
			if (value is bool && type != typeof(string)) {
				value = (bool)value ? 1 : 0;
			}
			if (type == typeof(bool)) {
				return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
			}
			if (type.IsEnum) {
				return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
