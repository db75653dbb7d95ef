/*
 * Formats one log line from severity, module and message, with an optional hashtable appended, and
 * passes it to the Unity Debug call that matches the severity. Every overload ends up in the
 * Func<string> form of Log. That form checks for a debug build first, so the message text is only
 * built when the line will be written. AppendValue renders nested tables, byte arrays and lists
 * recursively.
 */
using System;
using System.Collections;
using System.Text;

namespace TorsaNix.Utils
{
	/// <summary>
	/// Writes module logs through the engine's Debug, with the info table after the message. Debug
	/// messages are written in debug builds only, and a message given as a function is evaluated
	/// only when it is written.
	/// </summary>
	public static class GalterixLogger
	{
		public enum Severity
		{
			Debug,
			Info,
			Warning,
			Error
		}

		public static bool IsDebugBuild
		{
			get { return UnityEngine.Debug.isDebugBuild; }
		}

		public static void Debug(string moduleName, string message, Hashtable info = null)
		{
			Log(Severity.Debug, moduleName, () => message, info);
		}

		public static void Debug(string moduleName, Func<string> message, Hashtable info = null)
		{
			Log(Severity.Debug, moduleName, message, info);
		}

		public static void Info(string moduleName, string message, Hashtable info = null)
		{
			Log(Severity.Info, moduleName, () => message, info);
		}

		public static void Info(string moduleName, Func<string> message, Hashtable info = null)
		{
			Log(Severity.Info, moduleName, message, info);
		}

		public static void Warning(string moduleName, string message, Hashtable info = null)
		{
			Log(Severity.Warning, moduleName, () => message, info);
		}

		public static void Error(string moduleName, string message, Hashtable info = null)
		{
			Log(Severity.Error, moduleName, () => message, info);
		}

		public static void LogException(Exception exception, string moduleName, Severity severity)
		{
			Log(severity, moduleName, () => exception.GetType().Name + ": " + exception.Message, null);
			// After the one-line summary, the exception object itself also goes to
			// Debug.LogException.
			UnityEngine.Debug.LogException(exception);
		}

		public static void Log(Severity severity, string moduleName, string message, Hashtable info = null)
		{
			Log(severity, moduleName, () => message, info);
		}

		public static void Log(Severity severity, string moduleName, Func<string> message, Hashtable info)
		{
			// Debug lines are dropped outside debug builds before message() runs, so an expensive
			// lambda costs nothing there.
			if (severity == Severity.Debug && !IsDebugBuild)
				return;

			StringBuilder line = new StringBuilder();
			// Example: Info with module "Net", message "up" and table {port=7777} gives "[Info]
			// Net: up {port=7777}".
			line.AppendFormat("[{0}] {1}: {2}", severity, moduleName, message());
			if (info != null)
			{
				AppendValue(line.Append(' '), info);
			}

			if (severity == Severity.Error)
				UnityEngine.Debug.LogError(line.ToString());
			else if (severity == Severity.Warning)
				UnityEngine.Debug.LogWarning(line.ToString());
			else
				UnityEngine.Debug.Log(line.ToString());
		}

		static void AppendValue(StringBuilder line, object value)
		{
			if (value is Hashtable table)
			{
				line.Append('{');
				string separator = "";
				// Hashtable enumeration order is not fixed, so a table with several entries may
				// print them in any order.
				foreach (DictionaryEntry entry in table)
				{
					AppendValue(line.Append(separator).Append(entry.Key).Append('='), entry.Value);
					separator = ", ";
				}
				line.Append('}');
			}
			else if (value is byte[] bytes)
			{
				// Byte arrays are checked before IList because arrays are lists too; e.g. bytes 1
				// and 255 print as "01FF" instead of "[1, 255]".
				line.Append(Convert.ToHexString(bytes));
			}
			else if (value is IList list)
			{
				line.Append('[');
				for (int i = 0; i < list.Count; i++)
				{
					AppendValue(line.Append(i > 0 ? ", " : ""), list[i]);
				}
				line.Append(']');
			}
			else
			{
				// Any other value is appended with its string form; a null value adds nothing.
				line.Append(value);
			}
		}
	}
}
