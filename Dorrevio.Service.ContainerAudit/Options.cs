/*
 * Command-line options that CommandLineParser fills in for the audit run: skip-to and limit narrow
 * the agent list, the mode flags choose an interactive, dry-run or forced run, and verbose or
 * debug set the console log level. The three mode flags are checked for conflicts in
 * Program.ParseOptions, not here.
 */
using System;
using CommandLine;
using CommandLine.Text;

namespace Dorrevio.Service.ContainerAudit
{
    class Options
    {
        // Use this for testing, e.g. to skip to a later point in the the list of agents.
        [Option('S', "skip-to", Required = false,
            HelpText = "Skip everything up to a given agent id, e.g. for testing")]
        public int? SkipTo { get; set; }

        /// <summary>
        /// Null means no cap; 0 or a negative value yields no agents and the run exits.
        /// </summary>
        [Option('L', "limit", Required = false,
            HelpText = "Process at most N items")]
        public int? Limit { get; set; }

        /// <summary>
        /// When given, the file must exist or Program exits; when absent, Program falls back to
        /// DorrevioUtil.GetAppConfig.
        /// </summary>
        [Option('c', "conf", Required = false,
            HelpText = "Configuration file path (default ~/.config/cbu/audit.yaml).")]
        public string ConfigName { get; set; }

        /// <summary>
        /// All three mode flags default to false; with none set, Program still picks Interactive.
        /// </summary>
        [Option('i', "interactive", Default = false, Required = false,
            HelpText = "Prompt before running. This is the default.")]
        public Boolean Interactive { get; set; }

        [Option('n', "dryrun", Default = false, Required = false,
            HelpText = "Show the events that would be queued, but do not queue them.")]
        public Boolean DryRun { get; set; }

        /// <summary>
        /// Selects RunMode.Force, which records snapshots without the confirmation prompt.
        /// </summary>
        [Option('f', "force", Default = false, Required = false,
            HelpText = "Don't prompt for confirmation")]
        public Boolean Force { get; set; }

        [Option('v', "verbose", Default = false, Required = false,
            HelpText = "Verbose output  (print log messages >= INFO to stderr).")]
        public Boolean Verbose { get; set; }

        /// <summary>
        /// Debug takes precedence over Verbose when both are set.
        /// </summary>
        [Option('D', "debug", Default = false, Required = false,
            HelpText = "Debug output (print log messages >= DEBUG to stderr).")]
        public Boolean Debug { get; set; }

    }
}
