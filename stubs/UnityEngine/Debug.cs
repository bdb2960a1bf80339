// Stand-in for the Unity engine: Debug, writing one line per message to standard output.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// Console writes are already synchronized.
		private static void Write(string line) => Console.WriteLine(line);

		public static void Log(object message) => Write(message?.ToString() ?? "Null");
		/// <summary>
		/// The context argument is ignored in this stub, unlike Unity, which uses it to link the
		/// console message to that object in the editor.
		/// </summary>
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Write("Warning: " + message);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogError(object message) => Write("Error: " + message);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception exception) => Write(exception.GetType().Name + ": " + exception.Message);
		public static void LogException(Exception exception, Object context) => LogException(exception);

		// Nothing is drawn.
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true)
		{
		}
	}
}
