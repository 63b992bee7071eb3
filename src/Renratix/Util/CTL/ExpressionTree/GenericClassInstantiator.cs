using System;
using System.Reflection;

namespace Renratix.Util.CTL.ExpressionTree {
	/// <summary>
	/// Creates tree nodes whose generic arguments are known only at run time, and finds types by the
	/// names written in casts ("{int}") and function suffixes ("@f&lt;string&gt;").
	/// </summary>
	public static class GenericClassInstantiator {
		public static IEvaluatorExpression CreateGenericInstance(Type genericType, Type[] typeArguments, object[] arguments) {
			Type type = genericType.MakeGenericType(typeArguments);
			return (IEvaluatorExpression)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, arguments, null);
		}

		public static Type FindType(string name) {
			switch (name) {
				case "d":
				case "double":
					return typeof(double);
				case "i":
				case "int":
					return typeof(int);
				case "f":
				case "float":
					return typeof(float);
				case "long":
					return typeof(long);
				case "bool":
					return typeof(bool);
				case "string":
					return typeof(string);
				case "object":
					return typeof(object);
			}
			Type type = Type.GetType(name);
			if (type != null) {
				return type;
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				type = assembly.GetType(name);
				if (type != null) {
					return type;
				}
				foreach (Type t in assembly.GetTypes()) {
					if (t.Name == name) {
						return t;
					}
				}
			}
			return null;
		}
	}
}
