/*
 * Turns an "@function" call into a node. CreateFunctionExpression inspects the delegate's
 * parameter list to decide whether the context and a Type are passed and whether the last
 * parameter collects the extra arguments. It then checks the argument count and builds a Call<T>
 * for the result type through GenericClassInstantiator. At each evaluation, Call<T> evaluates the
 * arguments, converts each one to its parameter's type and invokes the delegate by reflection.
 */
using System;
using System.Reflection;

namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// Builds the node for an "@function" call. The delegate's parameters decide what it gets: an
	/// optional leading EvaluatorVariables (the evaluation context), an optional Type (from the
	/// "&lt;type&gt;" suffix), then one argument each, and a trailing array for the remaining ones.
	/// </summary>
	public static class FunctionExpression {
		/// <summary>
		/// Returns null, logging only when logErrors is set, for an unknown return type or a wrong
		/// argument count.
		/// </summary>
		public static IEvaluatorExpression CreateFunctionExpression(Delegate function, string returnType, bool logErrors, bool constant, IEvaluatorExpression[] args) {
			ParameterInfo[] parameters = function.Method.GetParameters();
			int offset = 0;
			// The context is recognized only as the first parameter, and the Type only in the slot
			// right after it (or first, when there is no context).
			bool passContext = parameters.Length > offset && parameters[offset].ParameterType == typeof(EvaluatorVariables);
			if (passContext) {
				offset++;
			}
			bool passType = parameters.Length > offset && parameters[offset].ParameterType == typeof(Type);
			if (passType) {
				offset++;
			}
			Type type = returnType == null ? null : GenericClassInstantiator.FindType(returnType);
			if (returnType != null && type == null) {
				if (logErrors) Log.W("Unknown return type " + returnType + " for " + function.Method.Name);
				return null;
			}
			// Any array-typed last parameter counts as varargs. For example, (EvaluatorVariables,
			// double, double[]) gives offset 1, varargs true and fixedCount 1, so it accepts one
			// or more arguments.
			bool varargs = parameters.Length > offset && parameters[parameters.Length - 1].ParameterType.IsArray;
			int fixedCount = parameters.Length - offset - (varargs ? 1 : 0);
			// Too few arguments always fail; too many fail only when there is no varargs
			// parameter.
			if (args.Length < fixedCount || (!varargs && args.Length != fixedCount)) {
				if (logErrors) Log.W("Function " + function.Method.Name + " takes " + fixedCount + " arguments, given " + args.Length);
				return null;
			}
			foreach (IEvaluatorExpression arg in args) {
				// The node is constant only when it is marked constant and every argument is
				// constant at creation.
				constant = constant && arg.IsConstant;
			}
			// With a "<type>" suffix, the node's T is that type; otherwise it is the delegate's
			// declared return type. The Type itself is handed to Call only when the delegate takes
			// one.
			Type resultType = type ?? function.Method.ReturnType;
			return GenericClassInstantiator.CreateGenericInstance(typeof(Call<>), new Type[] { resultType },
			                                                      new object[] { function, passContext, passType ? type : null, varargs, args, constant });
		}

		class Call<T> : TypedExpression<T> {
			private readonly Delegate function;
			private readonly bool passContext;
			private readonly Type type;
			private readonly bool varargs;
			private readonly IEvaluatorExpression[] args;
			private readonly bool constant;

			public Call(Delegate function, bool passContext, Type type, bool varargs, IEvaluatorExpression[] args, bool constant) {
				this.function = function;
				this.passContext = passContext;
				this.type = type;
				this.varargs = varargs;
				this.args = args;
				this.constant = constant;
			}

			public override bool IsConstant {
				get { return constant; }
			}

			public override T GetValue(ref EvaluatorVariables variables) {
				ParameterInfo[] parameters = function.Method.GetParameters();
				// Holds one slot per delegate parameter. The index p walks the parameters and a
				// walks the argument nodes.
				object[] values = new object[parameters.Length];
				int p = 0;
				if (passContext) {
					values[p++] = variables;
				}
				if (type != null) {
					values[p++] = type;
				}
				int a = 0;
				// Each fixed parameter takes one argument, converted to that parameter's type.
				for (; p < parameters.Length - (varargs ? 1 : 0); p++) {
					values[p] = ConvertValue(args[a++].GetValue(variables), parameters[p].ParameterType);
				}
				if (varargs) {
					Type elementType = parameters[p].ParameterType.GetElementType();
					// The remaining arguments fill an array of the element type. When no arguments
					// are left, the array is empty.
					Array rest = Array.CreateInstance(elementType, args.Length - a);
					for (int i = 0; i < rest.Length; i++) {
						rest.SetValue(ConvertValue(args[a + i].GetValue(variables), elementType), i);
					}
					values[p] = rest;
				}
				try {
					return (T)ConvertValue(function.DynamicInvoke(values), typeof(T));
				} catch (TargetInvocationException e) {
					// Rethrows the delegate's own exception instead of the reflection wrapper.
					throw e.InnerException;
				}
			}

			public override IEvaluatorExpression Condense() {
				for (int i = 0; i < args.Length; i++) {
					// The argument nodes are replaced in place with their condensed forms. Fold
					// then folds only when every argument became a plain constant.
					args[i] = args[i].Condense();
				}
				return Fold(args);
			}
		}
	}
}
