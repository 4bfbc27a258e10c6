// Stand-in for the maker's BrariVan.Utility.Common.Logging library, written from its callers in
// src/: each entry is one line on the standard error stream.
namespace BrariVan.Utility.Common.Logging {
	using System;

	public class LoggingCategory {
		public LoggingCategory(string name) {
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// The timer that TraceIn starts and TraceOut reads.
	/// </summary>
	public class Stopwatch : System.Diagnostics.Stopwatch {
	}

	public static class Log {
		private static void Write(string level, LoggingCategory category, string text) {
			Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level, category == null ? "General" : category.Name, text);
		}

		private static string Format(string format, object[] parameters) {
			return parameters == null || parameters.Length == 0 ? format : String.Format(format, parameters);
		}

		public static void Error(Exception exception) {
			Write("ERROR", null, exception.ToString());
		}

		public static void Error(LoggingCategory category, Exception exception) {
			Write("ERROR", category, exception.ToString());
		}

		public static void Error(Exception exception, string format, params object[] parameters) {
			Write("ERROR", null, Format(format, parameters) + Environment.NewLine + exception);
		}

		public static void Error(string format, params object[] parameters) {
			Write("ERROR", null, Format(format, parameters));
		}

		public static void Warn(string format, params object[] parameters) {
			Write("WARN", null, Format(format, parameters));
		}

		public static void Warn(LoggingCategory category, string text) {
			Write("WARN", category, text);
		}

		public static void Debug(string text) {
			Write("DEBUG", null, text);
		}

		public static Stopwatch TraceIn(LoggingCategory category) {
			Write("TRACE", category, "in");
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			return stopwatch;
		}

		public static void TraceOut(LoggingCategory category, Stopwatch stopwatch) {
			stopwatch.Stop();
			Write("TRACE", category, "out after " + stopwatch.ElapsedMilliseconds + " ms");
		}
	}
}
