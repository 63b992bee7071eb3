/*
 * Calls a method found by name on the type that another node returns. A placeholder holds the
 * name, an optional return-type name and the argument nodes, and cannot be evaluated itself.
 * Resolve picks a matching public method on the target's declared return type, chooses the result
 * type and builds a Bound<T>. At each evaluation, Bound<T> converts the arguments, evaluates the
 * target and invokes the method.
 */
using System;
using System.Reflection;

namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// "obj => $method(args)": a "$method" token first becomes a placeholder with the name and the
	/// arguments; Resolve binds it to the object and finds the method on the object's type.
	/// </summary>
	public class MethodCallExpression : IEvaluatorExpression {
		private readonly string name;
		private readonly string returnType;
		private readonly IEvaluatorExpression[] args;

		MethodCallExpression(string name, string returnType, IEvaluatorExpression[] args) {
			this.name = name;
			this.returnType = returnType;
			this.args = args;
		}

		public static MethodCallExpression Placeholder(string name, string returnType, IEvaluatorExpression[] args) {
			return new MethodCallExpression(name, returnType, args);
		}

		public bool IsConstant {
			get { return false; }
		}

		public Type GetReturnType() {
			return typeof(object);
		}

		/// <summary>
		/// An unresolved placeholder always throws when evaluated.
		/// </summary>
		public object GetValue(EvaluatorVariables variables) {
			throw new InvalidOperationException("Method " + name + " is called on nothing");
		}

		public IEvaluatorExpression Condense() {
			return this;
		}

		public IEvaluatorExpression Resolve(IEvaluatorExpression target, bool logErrors) {
			// The lookup uses the target node's declared return type, not the runtime type of its
			// value. A node typed object only finds the methods of object.
			Type targetType = target.GetReturnType();
			MethodInfo method = null;
			foreach (MethodInfo m in targetType.GetMethods()) {
				// The first method matching name and parameter count wins; overloads with the same
				// count are not told apart by parameter types.
				if (m.Name == name && m.GetParameters().Length == args.Length) {
					method = m;
					break;
				}
			}
			if (method == null) {
				if (logErrors) Log.W("Could not find method " + targetType + "." + name + " with " + args.Length + " arguments");
				return null;
			}
			// The result type is the named type if one is given, else the method's return type.
			// Void or an unknown name becomes object, and primitives become double; for example, a
			// method returning int yields a Bound<double>.
			Type resultType = returnType == null ? method.ReturnType : GenericClassInstantiator.FindType(returnType);
			if (resultType == null || resultType == typeof(void)) {
				resultType = typeof(object);
			} else if (resultType.IsPrimitive) {
				resultType = typeof(double);
			}
			return GenericClassInstantiator.CreateGenericInstance(typeof(Bound<>), new Type[] { resultType }, new object[] { target, method, args });
		}

		class Bound<T> : TypedExpression<T> {
			private readonly IEvaluatorExpression target;
			private readonly MethodInfo method;
			private readonly IEvaluatorExpression[] args;

			public Bound(IEvaluatorExpression target, MethodInfo method, IEvaluatorExpression[] args) {
				this.target = target;
				this.method = method;
				this.args = args;
			}

			public override bool IsConstant {
				get { return false; }
			}

			public override T GetValue(ref EvaluatorVariables variables) {
				ParameterInfo[] parameters = method.GetParameters();
				// Arguments are evaluated and converted before the target object is evaluated.
				object[] values = new object[args.Length];
				for (int i = 0; i < args.Length; i++) {
					values[i] = ConvertValue(args[i].GetValue(variables), parameters[i].ParameterType);
				}
				object obj = target.GetValue(variables);
				try {
					return (T)ConvertValue(method.Invoke(obj, values), typeof(T));
				} catch (TargetInvocationException e) {
					// Unwraps the reflection wrapper so that callers see the exception the method
					// itself threw.
					throw e.InnerException;
				}
			}
		}
	}
}
