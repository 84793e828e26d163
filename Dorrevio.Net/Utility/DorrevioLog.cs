using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Dorrevio.Net.Utility
{
	public static class DorrevioLog
	{
		static Hierarchy Repository
		{
			get { return (Hierarchy)LogManager.GetRepository(typeof(DorrevioLog).Assembly); }
		}

		/// <summary>
		/// Configures logging from a log4net XML file.
		/// </summary>
		public static void InitLog(string path)
		{
			XmlConfigurator.Configure(Repository, new FileInfo(path));
		}

		/// <summary>
		/// Adds a stderr appender that shows messages at the given level and above.
		/// </summary>
		public static void InitConsole(Level level)
		{
			var layout = new PatternLayout("%-5level %message%newline");
			layout.ActivateOptions();
			var console = new ConsoleAppender { Target = ConsoleAppender.ConsoleError, Threshold = level, Layout = layout };
			console.ActivateOptions();
			var root = Repository.Root;
			root.AddAppender(console);
			if (root.Level > level)
			{
				root.Level = level;
			}
			Repository.Configured = true;
		}
	}
}
