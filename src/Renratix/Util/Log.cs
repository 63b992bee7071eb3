/*
 * Writes each log message to the Unity console with a "CSLog" prefix and, while logFile is
 * non-null, also appends one line for it to that file under lockObject. Each level method formats
 * its message with string.Format, logs it, then hands the level letter, tag and text to LogToFile,
 * which writes and flushes under the lock. CopyLogFile turns file logging off for the copy and
 * back on in a finally block.
 */
using System;
using System.IO;
using UnityEngine;

namespace Renratix.Util
{
	// Logging calls that write to the Unity log and, while a log file is open, to that file as well.
	//
	// Logging calls have the form StyleTag(tag, message, arg1, ..., argn)
	static public class Log
	{
		private const string CS_LOG = "CSLog";

		// If this file is non-null, logging is occurring.
		static private BinaryWriter logFile;

		/// <summary>
		/// Default 16384; the one-argument CopyLogFile passes it on as the length limit, and the
		/// setter changes it without taking the lock.
		/// </summary>
		static private int maxLogSize = 1024 * 16;

		/// <summary>
		/// Guards logFile. C# locks are reentrant, so CopyLogFile can call itself and the start and
		/// stop methods while already holding it.
		/// </summary>
		static private object lockObject = new object();

		static public void StartLoggingToFile()
		{
			lock (lockObject)
			{
				if (logFile == null)
				{
					try
					{
					}
					catch (Exception)
					{
					}
				}
			}
		}
		
		static public void StopLoggingToFile()
		{
			lock (lockObject)
			{
				if (logFile != null)
				{
					try
					{
						logFile.Close();
					}
					catch (IOException)
					{
					}
					// Cleared even if Close threw, so later writes are skipped.
					logFile = null;
				}
			}
		}

		static public void CopyLogFile(Stream outputStream)
		{
			lock (lockObject)
			{
				CopyLogFile(outputStream, maxLogSize);
			}
		}

		static public void CopyLogFile(Stream outputStream, int maxLength)
		{
			lock (lockObject)
			{
				// Remembers whether file logging was on, so the finally block turns it back on
				// only in that case.
				bool doStart = logFile != null;
				if (doStart) StopLoggingToFile();

				try
				{
				}
				catch (IOException)
				{
				}
				finally
				{
					if (doStart) StartLoggingToFile();
				}
			}
		}

		static public void SetLogFileMaxSize(int maxSize)
		{
			maxLogSize = maxSize;
		}

		static public int GetLogFileMaxSize()
		{
			return maxLogSize;
		}
		
		private static void LogToFile(char type, string tag, string message)
		{
			lock (lockObject)
			{
				if (logFile != null)
				{
					try
					{
						// BinaryWriter writes each char as its encoded bytes and prefixes each
						// string with its encoded length.
						logFile.Write(type);
						logFile.Write('/');
						string timestamp = TimeManager.CurrentTimeMillis().ToString();
						// Drops the first two digits: "123456789" becomes "3456789". Math.Min
						// keeps Substring in range for short strings, so "5" becomes "".
						logFile.Write(timestamp.Substring(Math.Min(2, timestamp.Length))); // Cut off some of the timestamp.
						logFile.Write('/');
						if (tag != null)
						{
							logFile.Write(tag);
							logFile.Write(':');
						}
						if (message != null) logFile.Write(message);
						logFile.Write('\n');
						// Flushing after every line keeps the file current even if
						// StopLoggingToFile is never called.
						logFile.Flush();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		public static void D(string message, params object[] args)
		{
			// string.Format runs even with no args, so a message with a literal brace must write
			// it as "{{" or "}}", or a FormatException is thrown.
			message = string.Format(message, args);
			Debug.Log("CSLog: " + message);
			LogToFile('d', null, message);
		}
		public static void TagD(string tag, string message, params object[] args)
		{
			message = string.Format(message, args);
			Debug.Log("CSLog:" + tag + ": " + message);
			LogToFile('d', tag, message);
		}

		public static void W(string message, params object[] args)
		{
			message = string.Format(message, args);
			Debug.LogWarning("CSLog: " + message);
			LogToFile('w', null, message);
		}
		public static void TagW(string tag, string message, params object[] args)
		{
			message = string.Format(message, args);
			Debug.LogWarning("CSLog:" + tag + ": " + message);
			LogToFile('w', tag, message);
		}

		public static void E(string message, Exception t, params object[] args)
		{
			message = string.Format(message, args);
			Debug.LogError("CSLog: " + message);
			// PrintStackTrace runs before LogToFile, so in the file the stack trace comes before
			// its message line.
			if (t != null) PrintStackTrace(t);
			LogToFile('e', null, message);
		}
		public static void TagE(string tag, string message, Exception t, params object[] args)
		{
			message = string.Format(message, args);
			Debug.LogError("CSLog:" + tag + ": " + message);
 			if (t != null) PrintStackTrace(t);
			LogToFile('e', tag, message);
		}
		
		public static void PrintStackTrace(Exception t)
		{
			lock(lockObject)
			{
				Debug.LogError("CSLog: " + t.StackTrace);
				try
				{
					if (logFile != null)
					{
						logFile.Write(t.StackTrace);
						logFile.Write('\n');
					}
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
