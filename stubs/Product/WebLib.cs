// Stand-in for the product's logging library CVWebLibStandard, which can't be had here.
using System;
using System.Collections.Generic;
using System.IO;

namespace CVWebLibStandard
{
	public static class LogUtil
	{
		private static readonly Dictionary<string, EvDebugStandardWrapper> loggers = new Dictionary<string, EvDebugStandardWrapper>();

		/// <summary>
		/// Sets up the log called name: the file name.log in the folder for the focus under the
		/// setting CV_LOG_DIR (the temp folder when unset).
		/// </summary>
		public static void Initialize(string name, string focus, bool flag)
		{
			string dir = Path.Combine(Environment.GetEnvironmentVariable("CV_LOG_DIR") ?? Path.GetTempPath(), focus);
			Directory.CreateDirectory(dir);
			lock (loggers)
				loggers[name] = new EvDebugStandardWrapper(Path.Combine(dir, name + ".log"));
		}

		public static EvDebugStandardWrapper getLogger(string name)
		{
			lock (loggers)
				return loggers[name];
		}
	}

	public class EvDebugStandardWrapper
	{
		private readonly string path;

		internal EvDebugStandardWrapper(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// The setting CV_LOG_LEVEL, 0 when unset.
		/// </summary>
		public int GetLogLevel()
		{
			int.TryParse(Environment.GetEnvironmentVariable("CV_LOG_LEVEL"), out int level);
			return level;
		}

		public void LogModuleFunction(int level, string user, string function, ulong jobId, string format, params object[] args)
		{
			Write(level, jobId, user + " " + function, format, args);
		}

		public void LogFunction(int level, string function, ulong jobId, string format, params object[] args)
		{
			Write(level, jobId, function, format, args);
		}

		private void Write(int level, ulong jobId, string source, string format, object[] args)
		{
			string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {jobId} {source} {string.Format(format, args)}{Environment.NewLine}";
			lock (this)
				File.AppendAllText(path, line);
		}
	}
}
