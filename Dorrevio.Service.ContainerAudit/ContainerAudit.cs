/*
 * Walks the non-deleted machine agents and records a container snapshot for each, after signing in
 * as a configured service user. RunScan fetches the agents, orders them by user domain id, can
 * skip to a given agent id and cap the count, then asks for confirmation in interactive mode. For
 * each agent it authenticates as that agent's user, or as the account admin, whenever the cloud
 * account changes. It then asks the audit manager to record the snapshot, or only logs in dry-run
 * mode. An authentication failure marks the whole cloud account as failed so its later agents are
 * skipped; any other exception leaves RunScan.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using log4net;
using log4net.Core;
using log4net.Appender;
using Dorrevio.Net.Utility;
using Dorrevio.Net.Managers.ContainerAudit;
using Dorrevio.Net.Managers.Security;
using Dorrevio.Net.Managers.Users;
using Dorrevio.Net.Models;
using Dorrevio.Net.Models.Security.Authentication;
using Dorrevio.Net.Managers.Authentication;
using System.Security.Authentication;
using System.Net;
using Dorrevio.Net.Settings;
using static Dorrevio.Net.Utility.Extensions;
using Dorrevio.Net.DataAccess.ContainerAudit;
using Dorrevio.Net.DataAccess.Users;
using Dorrevio.Net.ExternalAPIs.Gallerel.CloudAuth.V2;

namespace Dorrevio.Service.ContainerAudit
{
    /// <summary>
    /// Container Audit service records a snapshot of the container of each active agent
    /// </summary>
    public class ContainerAudit
    {
        #region Services
        /// <summary>
        /// Set once in the constructor; the authentication manager serves both the service-user
        /// login and each agent's user login.
        /// </summary>
        private IAuthenticationManager _authenticationManager;
        private IContainerAuditManager _containerAuditManager;
        private IUserManager _userManager;
        #endregion

        /// <summary>
        /// Container Audit service constructor
        /// </summary>
        /// <param name="authenticationManager"></param>
        /// <param name="containerAuditManager"></param>
        /// <param name="userManager"></param>
        public ContainerAudit(IAuthenticationManager authenticationManager, IContainerAuditManager containerAuditManager, IUserManager userManager)
        {
            _authenticationManager = authenticationManager;
            _containerAuditManager = containerAuditManager;
            _userManager = userManager;
        }

        /// <summary>
        /// Get database agents and queue them into container audit for recording container snapshot
        /// </summary>
        public void RunScan(RunMode mode = RunMode.Interactive, int? limit = null, int? skip_to = null)
        {
            using (new ScopeLog())
            {
                // Runs before any agent is read; on failure it exits the process, so the scan
                // never starts unauthenticated.
                AuthenticateServiceUser();             

                log.Debug($"Executing in mode: {mode}");
                log.Info("Gathering list of active agents");
                // SkipWhile drops agents until the first whose ID equals skip_to; with skip_to
                // null the predicate compares an ID with itself and skips nothing. The skip runs
                // after ordering by UserDomainId, so it skips by position in that order, not by ID
                // value: with IDs ordered 7, 3, 9 and skip_to 3, only 7 is dropped. A skip_to that
                // matches no agent drops them all.
                var activeAgentsFromDbAll =
                    _containerAuditManager.GetMachineAgentsNotDeleted()
                    .OrderBy(m => m.UserDomainId)
                    .SkipWhile(a => a.ID != (skip_to ?? a.ID));

                // A null limit means no cap; a limit of 0 or less yields no agents and so reaches
                // the fatal exit below.
                var activeDbAgents = activeAgentsFromDbAll.Take(limit ?? int.MaxValue);
                var count = activeDbAgents.Count();

                // Zero agents, whether from an empty table, an unmatched skip_to or a limit of 0,
                // ends the process with exit code 1.
                if ((activeDbAgents == null || count == 0))
                {
                    log.Fatal("No agents found; something is probably wrong. Try with --debug.");
                    Environment.Exit(1);
                }

                log.Info($"Processing {count} agents");
                // Only interactive mode asks; declining exits before any agent is touched.
                CheckPrompt(mode, count);

                // Starts at 0, so the first agent triggers authentication unless its account id is
                // 0.
                int last_cloud_acct_id = 0;
                // Accounts whose authentication failed once; their remaining agents are skipped
                // rather than retried.
                var failed_accts = new List<int>();
                int i = 0;
                foreach (var m in activeDbAgents)
                {
                    i++;
                    var todo_desc = m.TodoDesc();
                    var i_out_of = $"({i}/{count})";
                    var desc = "recording snapshot of container: " + todo_desc;

                    if (failed_accts.Contains(m.CloudAccountId))
                    {
                        log.Error($"{i_out_of} skipping {todo_desc} (account failed auth)");
                        continue;
                    }

                    try
                    {
                        // Authentication happens only when the account differs from the previous
                        // agent's. Agents are sorted by UserDomainId, not account, so an account
                        // whose agents aren't adjacent is authenticated again each time it recurs.
                        // last_cloud_acct_id is set only after AuthenticateUser returns, so a
                        // failed account never becomes the current one.
                        if (m.CloudAccountId != last_cloud_acct_id)
                        {                            
                            AuthenticateUser(m.UserDomainId);
                            last_cloud_acct_id = m.CloudAccountId;
                        }

                        // The dry-run check comes after authentication, so a dry run still reports
                        // accounts that would fail auth.
                        if (mode == RunMode.DryRun)
                        {
                            log.Info($"{i_out_of} (not) {desc} (dry run)");
                            continue;
                        }

                        log.Debug($"{i_out_of} {desc}");
                        _containerAuditManager.RecordContainerSnapshot(m);
                        // Rebuilt after recording so the log line shows the object and byte counts
                        // read from the agent once the call has returned.
                        todo_desc = m.TodoDesc(with_stats: true);
                        log.Info($"{i_out_of} recorded snapshot of {todo_desc}");

                    }
                    catch (Exception ex) when (ex.IsAuthErr())
                    {
                        // Only errors matched by IsAuthErr are caught here; any other exception
                        // leaves the loop and RunScan, ending the scan. When the exception wraps
                        // another, the outer message goes to debug and the inner one is reported.
                        var unwrapped_ex = ex.Unwrapped();
                        if (ex != unwrapped_ex) log.Debug(ex.Message);

                        // A WebException is reported through its Summary(); any other exception
                        // through its Message.
                        var auth_err = (unwrapped_ex as WebException)?.Summary() ??
                            unwrapped_ex.Message;
                        log.Error($"{i_out_of} failed to record snapshot for {todo_desc} ({auth_err})");
                        // Lets the check at the top of the loop skip this account's later agents.
                        failed_accts.Add(m.CloudAccountId);
                    }
                }

                // These closing messages are logged whether or not some accounts failed.
                if (mode == RunMode.DryRun)
                {
                    log.Info("Container snapshots (not) processed successfully (dry run)");
                }
                else
                {
                    log.Info("Container snapshots processed successfully.");
                }
            }
        }

        /// <summary>
        /// Reads the service credentials from app settings keyed by the WEBSITE_SETTING names and
        /// authenticates once for the run; a ticket that isn't authenticated logs fatal and exits
        /// with code 1.
        /// </summary>
        private void AuthenticateServiceUser()
        {
            log.Debug("Authenticating Container Audit service user...");
            var userCredentials = new AppUserCredentials
            {
                Username = AppSetting.Settings[WEBSITE_SETTING.CONTAINERAUDIT_SERVICE_USER.ToString()],
                Password = AppSetting.Settings[WEBSITE_SETTING.CONTAINERAUDIT_SERVICE_PASS.ToString()]
            };

            var ticket = _authenticationManager.Authenticate(userCredentials);

            if (ticket.IsAuthenticated)
            {
                log.Debug($"Successfully authenticated as service user {userCredentials.Username}");
            }
            else
            {
                log.Fatal($"Failed to authenticate as service user {userCredentials.Username}");
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Force and DryRun return without prompting. In Interactive mode a declined confirmation
        /// is written to the log and to stderr, and the process exits with code 1.
        /// </summary>
        private void CheckPrompt(RunMode mode, int count)
        {
            if (mode == RunMode.Interactive)
            {
                var msg = $"Found {count} " +
                    $"agent(s) for recording container snapshots. Queue agents ?";

                if (DorrevioUtil.confirm(msg))
                {
                    log.Debug("Continuing per user confirmation");
                }
                else
                { 
                    var done = "User didn't confirm; aborting";
                    log.Info(done);
                    Console.Error.WriteLine(done);
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// Logs in as the user record found by userDomainId. If that ticket lacks the admin role,
        /// the account's admin is looked up through CloudAuth_v2_0 with the first ticket's token
        /// and KeystoneUserId, and the ticket is replaced by one for that admin. A null or
        /// unauthenticated final ticket throws AuthenticationException, which IsAuthErr matches, so
        /// RunScan marks the account failed instead of ending the scan.
        /// </summary>
        void AuthenticateUser(int userDomainId)
        {
            using (new ScopeLog())
            {
                log.Debug(string.Format("Authenticating UserDomainId: {0}", userDomainId));

                var rec_user = _userManager.GetUser(userDomainId);
                var ticket = _authenticationManager.Authenticate(rec_user.UserName);

                // Check if the user is not a nova admin, if true, authenticate with
                // admin user else continue.
                if (ticket != null && !ticket.HasAdminRole)
                {
                    var accountAdmin = CloudAuth_v2_0.GetUserAdmin(ticket.AuthToken, ticket.KeystoneUserId);
                    ticket = _authenticationManager.Authenticate(accountAdmin.username);
                }

                if (ticket != null && ticket.IsAuthenticated)
                    log.Debug($"successfully authed {rec_user}");
                else
                    throw new AuthenticationException($"Couldn't auth {rec_user}");
            }
        }

        static readonly ILog log = LogManager.GetLogger(typeof(ContainerAudit));
    }
}
