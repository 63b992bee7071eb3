/*
 * Reads or writes a reflected field on the object produced by the target node. A read converts the
 * field's value to T; a write converts the assigned value to the field's own type.
 */
using System.Reflection;

namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// "obj->field": reads (or assigns) a field of the operand's value; numeric fields come as double.
	/// </summary>
	public class FieldReferenceExpression<T> : TypedExpression<T>, IEvaluatorAssignee {
		private IEvaluatorExpression target;
		private readonly FieldInfo field;

		public FieldReferenceExpression(IEvaluatorExpression target, FieldInfo field) {
			this.target = target;
			this.field = field;
		}

		public override bool IsConstant {
			get { return false; }
		}

		public override T GetValue(ref EvaluatorVariables variables) {
			object obj = target.GetValue(variables);
			// A null target gives default(T) for instance fields. Static fields are read with a
			// null instance.
			if (obj == null && !field.IsStatic) {
				return default(T);
			}
			return (T)ConvertValue(field.GetValue(obj), typeof(T));
		}

		public bool IsAssignableFrom(IEvaluatorExpression value) {
			// Readonly fields reject assignment. The type check compares the value's declared
			// return type with T, not with the field's type.
			return !field.IsInitOnly && typeof(T).IsAssignableFrom(value.GetReturnType());
		}

		public void Assign(object value, ref EvaluatorVariables variables) {
			field.SetValue(target.GetValue(variables), ConvertValue(value, field.FieldType));
		}

		public override IEvaluatorExpression Condense() {
			// Only the target is condensed. The node stays unfolded because the field is read
			// again at each evaluation.
			target = target.Condense();
			return this;
		}
	}
}
