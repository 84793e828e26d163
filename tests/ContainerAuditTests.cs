/*
 * Runs the container audit scan end to end with the same managers a host would build, on a fresh
 * TestBed configuration. It then compares the snapshot rows that TestBed reads back, each written
 * as agent id, object count and bytes. The cases cover forced, dry-run, skip_to and limit runs, a
 * sign-in through an account admin, and an account whose sign-in fails.
 */
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;
using Dorrevio.Net.Core.Security.LoginTicket;
using Dorrevio.Net.DataAccess.ContainerAudit;
using Dorrevio.Net.DataAccess.Users;
using Dorrevio.Net.Managers.Authentication;
using Dorrevio.Net.Managers.ContainerAudit;
using Dorrevio.Net.Managers.Users;
using Dorrevio.Net.Models;
using Dorrevio.Service.ContainerAudit;

namespace Dorrevio.Tests
{
    public class ContainerAuditTests
    {
        static void Scan(RunMode mode, int? limit = null, int? skip_to = null)
        {
            TestBed.NewConfig();
            new ContainerAudit(new AuthenticationManager(), new ContainerAuditManager(new ContainerAuditDataAccess()),
                new UserManager(new UserDataAccess())).RunScan(mode, limit, skip_to);
        }

        [Fact]
        public void ForcedScanRecordsEachAgentWithStandinTotals()
        {
            // In a forced run of every agent, agent 11 has 2 objects and 350 bytes, agent 12 has 1
            // and 4096, and agent 21 has 3 and 60.
            Scan(RunMode.Force);
            Assert.Equal(new[] { "11 2 350", "12 1 4096", "21 3 60" }, TestBed.Snapshots());
        }

        [Fact]
        public void NonAdminUserIsSignedInThroughAccountAdmin()
        {
            // skip_to 21 with limit 1 scans agent 21 alone. Its user is not an admin, so the
            // active ticket is expected to end up as the account admin's, u-bob-admin.
            Scan(RunMode.Force, limit: 1, skip_to: 21);
            Assert.Equal("u-bob-admin", LoginTicketManager.GetActiveLoginTicket().KeystoneUserId);
            Assert.Equal(new[] { "21 3 60" }, TestBed.Snapshots());
        }

        [Fact]
        public void AccountThatCannotSignInIsLoggedAndItsLaterAgentsSkipped()
        {
            var logged = new MemoryAppender();
            // The MemoryAppender is attached to the repository of the service's assembly so that
            // its ERROR events can be read back below.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(ContainerAudit).Assembly), logged);
            Scan(RunMode.Force, skip_to: 21);
            var errors = logged.PopAllEvents().Where(e => e.Level == log4net.Core.Level.Error).Select(e => e.RenderedMessage).ToList();
            Assert.Equal(2, errors.Count);
            // After agent 31 of account 1003 fails with 401, agent 32 of the same account is
            // skipped rather than tried, and only agent 21 gets a row.
            Assert.StartsWith("(2/3) failed to record snapshot for 1003::31::31 (401", errors[0]);
            Assert.Equal("(3/3) skipping 1003::32::32 (account failed auth)", errors[1]);
            Assert.Equal(new[] { "21 3 60" }, TestBed.Snapshots());
        }

        [Fact]
        public void DryRunRecordsNothing()
        {
            // DryRun must store no rows.
            Scan(RunMode.DryRun);
            Assert.Empty(TestBed.Snapshots());
        }

        [Fact]
        public void SkipToAndLimitPickTheAgents()
        {
            // skip_to 12 starts at agent 12, and limit 2 stops after two agents, 12 and 21.
            Scan(RunMode.Force, limit: 2, skip_to: 12);
            Assert.Equal(new[] { "12 1 4096", "21 3 60" }, TestBed.Snapshots());
        }
    }
}
