using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CommandLine;
using log4net;

namespace Dorrevio.Net.Utility
{
	public static class DorrevioUtil
	{
		static readonly ILog log = LogManager.GetLogger(typeof(DorrevioUtil));

		/// <summary>
		/// Set to let the thread of ApplicationLock give up its lock and end.
		/// </summary>
		public static volatile bool _mSingletonRelease = false;

		/// <summary>
		/// The log4net configuration shipped beside the program.
		/// </summary>
		public static string GetLogConfig(string app)
		{
			return Path.Combine(AppContext.BaseDirectory, $"{app}.log4net.config");
		}

		/// <summary>
		/// The default configuration of the program, ~/.config/cbu/{app}.yaml.
		/// </summary>
		public static string GetAppConfig(string app)
		{
			var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			return Path.Combine(home, ".config", "cbu", $"{app}.yaml");
		}

		/// <summary>
		/// Asks a yes/no question on the console; only an answer starting with y is a yes.
		/// </summary>
		public static bool confirm(string msg)
		{
			Console.Write($"{msg} [y/N] ");
			var answer = Console.ReadLine();
			return answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The parser has printed the usage already; ends the process, with 0 for --help and --version.
		/// </summary>
		public static void ParseError(IEnumerable<Error> errors)
		{
			Environment.Exit(errors.IsHelp() || errors.IsVersion() ? 0 : 1);
		}

		/// <summary>
		/// An unstarted thread that holds the lock of the app until _mSingletonRelease is set. When
		/// another process holds it, the thread logs that and ends the process with 1.
		/// </summary>
		public static Thread ApplicationLock(string app)
		{
			return new Thread(() =>
			{
				FileStream held;
				try
				{
					held = new FileStream(Path.Combine(Path.GetTempPath(), $"dorrevio-{app}.lock"),
						FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException)
				{
					log.Fatal($"Another {app} is running");
					Environment.Exit(1);
					return;
				}
				using (held)
				{
					while (!_mSingletonRelease)
					{
						Thread.Sleep(100);
					}
				}
			});
		}
	}
}
