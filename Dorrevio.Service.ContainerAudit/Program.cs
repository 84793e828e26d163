/*
 * Entry point: parses the command line into static fields, sets up file and console logging, takes
 * an application lock, loads the YAML configuration and runs one container audit scan. Parsing
 * must finish first, since the debug and verbose flags set the console level and the conf option
 * chooses the YAML file. Any exception escaping the scan is logged as fatal and the process exits
 * with code 1. The finally block sets DorrevioUtil._mSingletonRelease and joins the lock thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using CommandLine.Text;
using CommandLine;
using log4net;
using log4net.Core;
using log4net.Util;
using log4net.Appender;
using Dorrevio.Net.Managers.ContainerAudit;
using Dorrevio.Net.Managers.Security;
using Dorrevio.Net.Managers.Users;
using Dorrevio.Net.Utility;
using Dorrevio.Net.Managers.Authentication;
using Dorrevio.Net.Settings;
using static Dorrevio.Net.Settings.AppSetting;
using Dorrevio.Net.DataAccess.ContainerAudit;
using Dorrevio.Net.DataAccess.Users;
using Dorrevio.Net.Models;


namespace Dorrevio.Service.ContainerAudit
{
    class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));
        private static string _mConfigName = null;
        private static bool _mVerbose = false;
        private static bool _mDebug = false;
        /// <summary>
        /// Stays Interactive unless ParseOptions picks otherwise.
        /// </summary>
        private static RunMode _mMode = RunMode.Interactive;

        /// <summary>
        /// Kept so Main can pass Limit and SkipTo to RunScan.
        /// </summary>
        private static Options _mOptions;

        /// <summary>
        /// Thread returned by DorrevioUtil.ApplicationLock; it stays null if Main fails before the
        /// lock is taken, which the finally block checks.
        /// </summary>
        public static Thread singleton;

        /// <summary>
        /// Runs as the parser's success callback, so it completes before ParseArguments returns to
        /// Main.
        /// </summary>
        private static void ParseOptions(Options _opts)
        {
           _mOptions = _opts;
            _mConfigName = _opts.ConfigName;
            if (!String.IsNullOrEmpty(_mConfigName))
            {
                if (!File.Exists(_mConfigName))
                {
                    Console.Error.WriteLine($"No such file exists {_mConfigName}");
                    Environment.Exit(1);
                }
            }
            _mVerbose = _opts.Verbose;
            _mDebug = _opts.Debug;

            // If more than one of dryrun, force and interactive is given, raise
            // an error so the user can correct the command line.
            if (new[] { _opts.DryRun, _opts.Force, _opts.Interactive }
                .Where(o => o == true).Take(2).Count() > 1)
            {
                var conf_err =
                    "Conflicting options. Specify only one of --dryrun, --force, or " +
                    "--interactive. --interactive is the default.";
                Console.Error.WriteLine(conf_err);
                Environment.Exit(1);
                return;
            }

            // After the conflict check at most one flag is true, so the branch order doesn't
            // matter; with none set, the final else keeps Interactive.
            if (_opts.DryRun)
            {
                _mMode = RunMode.DryRun;
            }
            else if (_opts.Interactive)
            {
                _mMode = RunMode.Interactive;
            }
            else if (_opts.Force)
            {
                _mMode = RunMode.Force;
            }
            else
            {
                _mMode = RunMode.Interactive;
            }

            // Written straight to stdout because console logging is only set up after parsing.
            if (_mDebug)
            {
                Console.WriteLine($"Config Name: {_mConfigName} Verbose: {_mVerbose} Debug: {_mDebug} Mode: {_mMode}");
            }
        }

        private static void ParseError(IEnumerable<CommandLine.Error> _errs)
        {
            // If the command line arguments are not in the expected form,
            // print a usage message and exit.
            DorrevioUtil.ParseError(_errs);
        }

        /// <summary>
        /// Parser.Default invokes ParseOptions on success or ParseError on failure before this
        /// method returns.
        /// </summary>
        private static void ParseArguments(string[] _args)
        {
            Parser.Default.ParseArguments<Options>(_args)
            .WithParsed<Options>(_opts => ParseOptions(_opts))
            .WithNotParsed<Options>((_errs) => ParseError(_errs));
        }

        private static void Main(string[] _args)
        {
            // Install singleton thread, so we can be sure only a single
            // audit runs to completion at a time.
            try
            {
                const string app_name = "audit";

                ParseArguments(_args);

                // Initialize logging configuration.
                DorrevioLog.InitLog(DorrevioUtil.GetLogConfig(app_name));

                // Initialize console out logging
                if (_mDebug)
                {
                    // Debug shows every level, Verbose shows Info and above, and otherwise only
                    // Warn and above reach the console.
                    DorrevioLog.InitConsole(Level.Debug);
                }
                else if (_mVerbose)
                {
                    DorrevioLog.InitConsole(Level.Info);
                }
                else
                {
                    DorrevioLog.InitConsole(Level.Warn);
                }

                // The lock is taken before the YAML configuration is loaded and the scan runs.
                singleton = DorrevioUtil.ApplicationLock(app_name);
                singleton.Start();


                // Null means --conf was absent; DorrevioUtil.GetAppConfig then supplies the
                // default path for app name "audit".
                string _cfgName = (_mConfigName == null) ? DorrevioUtil.GetAppConfig(app_name) : _mConfigName;
                //Load and initialize yaml object
                YamlConfManager.LoadYamlConfiguration(_cfgName);
                // Sets ApplicationEnv from the appSetting section as the log4net global property
                // _Environment.
                GlobalContext.Properties["_Environment"] = YamlConfManager.GetScalarValue("appSetting", "ApplicationEnv");

                // Concrete managers and data-access classes are wired here; ContainerAudit only
                // sees their interfaces.
                var service = new ContainerAudit(
                    new AuthenticationManager(),
                    new ContainerAuditManager(new ContainerAuditDataAccess()),
                    new UserManager(new UserDataAccess()));

                // Mode, limit and skip-to pass straight through from the command line; RunScan may
                // itself exit the process.
                service.RunScan(_mMode, _mOptions.Limit, _mOptions.SkipTo);

            }
            catch (Exception ex)
            {
                // Catches anything RunScan lets through, including failures from recording a
                // snapshot that IsAuthErr didn't match.
                log.Fatal("Unexpected Error Occurred !!", ex);
                Environment.Exit(1);
            }
            finally
            {
                // Release singleton thread, so that the next audit can run.
                DorrevioUtil._mSingletonRelease = true;
                if (singleton != null)
                {
                    // Blocks until the lock thread ends, so Main doesn't return while that thread
                    // is still running.
                    singleton.Join();
                }
            }
        }
    }
}
