using System;
using System.Runtime.CompilerServices;
using log4net;

namespace Dorrevio.Net.Utility
{
	/// <summary>
	/// Logs entering the calling method at DEBUG, and leaving it when disposed.
	/// </summary>
	public class ScopeLog : IDisposable
	{
		static readonly ILog log = LogManager.GetLogger(typeof(ScopeLog));
		readonly string _scope;

		public ScopeLog([CallerMemberName] string method = null, [CallerFilePath] string file = null)
		{
			_scope = $"{System.IO.Path.GetFileNameWithoutExtension(file)}.{method}";
			log.Debug($"Entering {_scope}");
		}

		public void Dispose()
		{
			log.Debug($"Leaving {_scope}");
		}
	}
}
