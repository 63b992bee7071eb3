// Stand-in for the engine's script messaging (internal): calls script methods by name, private ones and
// those of base classes included, as the engine does for Awake/Update/..., SendMessage and Invoke.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		// Every method of that name on the script's class and its bases up to MonoBehaviour, most derived first.
		static MethodInfo[] Find(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!cache.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo[]>();
				cache[type] = byName;
			}
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found))
				return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition)
						list.Add(m);
				}
			}
			found = list.ToArray();
			byName[name] = found;
			return found;
		}

		internal static bool Has(Component target, string name)
		{
			return target is MonoBehaviour && Find(target.GetType(), name).Length > 0;
		}

		// Calls a parameterless message; returns what it returned. Exceptions are logged.
		internal static object Call(Component target, string name)
		{
			object result;
			TryCall(target, name, out result);
			return result;
		}

		// Calls a parameterless message; false if the script has none of that name.
		internal static bool TryCall(Component target, string name, out object result)
		{
			result = null;
			if (!(target is MonoBehaviour))
				return false;
			foreach (MethodInfo m in Find(target.GetType(), name))
			{
				if (m.GetParameters().Length == 0)
				{
					result = Invoke(m, target, null);
					return true;
				}
			}
			return false;
		}

		// Calls a message with the argument (or without, when the method takes none); false if none found.
		internal static bool Send(Component target, string name, object value)
		{
			MethodInfo[] methods = Find(target.GetType(), name);
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
				{
					Invoke(m, target, new object[] { value });
					return true;
				}
			}
			foreach (MethodInfo m in methods)
			{
				if (m.GetParameters().Length == 0)
				{
					Invoke(m, target, null);
					return true;
				}
			}
			foreach (MethodInfo m in methods)
			{
				if (m.GetParameters().Length == 1)
				{
					Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": the argument does not match");
					return true;
				}
			}
			return false;
		}

		static object Invoke(MethodInfo m, Component target, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return null;
		}
	}
}
