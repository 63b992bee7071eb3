// Stand-in for UnityEngine.Debug: writes each message to standard output with a "[Log]"-style prefix and
// passes it to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Write(LogType.Log, "[Log] ", ToText(message), "");
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, "[Warning] ", ToText(message), "");
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, "[Error] ", ToText(message), "");
		}

		public static void LogException(Exception exception)
		{
			LogException(exception, null);
		}

		/// <summary>
		/// The context object is ignored here, whereas Unity ties the message to it so the Editor
		/// can select that object.
		/// </summary>
		public static void LogException(Exception exception, Object context)
		{
			string condition = exception == null ? "Null" : exception.GetType().FullName + ": " + exception.Message;
			string stackTrace = exception == null ? "" : exception.StackTrace ?? "";
			for (Exception inner = exception == null ? null : exception.InnerException; inner != null; inner = inner.InnerException)
				stackTrace += Environment.NewLine + "Rethrow as " + inner.GetType().FullName + ": " + inner.Message + Environment.NewLine + inner.StackTrace;
			Write(LogType.Exception, "[Exception] ", condition, stackTrace);
		}

		public static void AssertFormat(bool condition, string format, params object[] args)
		{
			if (!condition)
				Write(LogType.Assert, "[Assert] ", string.Format(format, args), "");
		}

		static string ToText(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		static void Write(LogType type, string prefix, string condition, string stackTrace)
		{
			Console.Out.WriteLine(stackTrace.Length == 0 ? prefix + condition : prefix + condition + Environment.NewLine + stackTrace);
			try
			{
				Application.RaiseLogMessage(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.Out.WriteLine("[Exception] " + e);
			}
		}
	}
}
