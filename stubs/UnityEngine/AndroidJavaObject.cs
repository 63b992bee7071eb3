// Stand-in for UnityEngine.AndroidJavaObject: no Java here; every call is answered by AndroidDevice (a plain
// device) and never throws.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly string className;

		internal AndroidJavaObject(string className)
		{
			this.className = className;
		}

		public void Call(string methodName, params object[] args)
		{
			AndroidDevice.Answer(className, methodName, args);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return As<ReturnType>(AndroidDevice.Answer(className, methodName, args));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			AndroidDevice.Answer(className, methodName, args);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return As<ReturnType>(AndroidDevice.Answer(className, methodName, args));
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return As<FieldType>(AndroidDevice.Answer(className, fieldName, null));
		}

		public void Dispose()
		{
		}

		static T As<T>(object answer)
		{
			if (answer is T)
			{
				return (T)answer;
			}
			// A Java object nobody answers for is an empty object, a string array an empty one.
			if (typeof(T) == typeof(AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject("java.lang.Object");
			}
			if (typeof(T) == typeof(string[]))
			{
				return (T)(object)new string[0];
			}
			return default(T);
		}
	}
}
