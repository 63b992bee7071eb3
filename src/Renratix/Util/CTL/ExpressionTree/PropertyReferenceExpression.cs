/*
 * Reads or writes a reflected property on the object the target node produces. A read converts the
 * value to T; a write converts the assigned value to the property's type. The node is never
 * folded, since the property is read again at each evaluation.
 */
using System.Reflection;

namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// "obj->property": reads (or assigns) a property of the operand's value; numeric properties come as double.
	/// </summary>
	public class PropertyReferenceExpression<T> : TypedExpression<T>, IEvaluatorAssignee {
		private IEvaluatorExpression target;
		private readonly PropertyInfo property;

		public PropertyReferenceExpression(IEvaluatorExpression target, PropertyInfo property) {
			this.target = target;
			this.property = property;
		}

		public override bool IsConstant {
			get { return false; }
		}

		public override T GetValue(ref EvaluatorVariables variables) {
			object obj = target.GetValue(variables);
			// A null target gives default(T) for instance properties. Static getters are called
			// with a null instance.
			if (obj == null && !property.GetGetMethod().IsStatic) {
				return default(T);
			}
			return (T)ConvertValue(property.GetValue(obj, null), typeof(T));
		}

		public bool IsAssignableFrom(IEvaluatorExpression value) {
			// Assignment needs a setter. The type check compares the value's declared return type
			// with T rather than with the property's type.
			return property.CanWrite && typeof(T).IsAssignableFrom(value.GetReturnType());
		}

		public void Assign(object value, ref EvaluatorVariables variables) {
			// The index argument is null, so the property is written as a non-indexed property.
			property.SetValue(target.GetValue(variables), ConvertValue(value, property.PropertyType), null);
		}

		public override IEvaluatorExpression Condense() {
			target = target.Condense();
			return this;
		}
	}
}
