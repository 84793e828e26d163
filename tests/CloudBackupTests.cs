using Xunit;
using Dorrevio.Net.DataAccessException;
using Dorrevio.Net.Managers.Authentication;
using Dorrevio.Net.Models;
using Dorrevio.Net.Models.Security.Authentication;
using Dorrevio.Net.SiblingAPIs;

namespace Dorrevio.Tests
{
    /// <summary>
    /// CloudBackup's calls against the stand-in's backup API, signed in as alice.
    /// </summary>
    public class CloudBackupTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every one; a refused
        /// sign-in fails the test here instead of in a later call.
        /// </summary>
        public CloudBackupTests()
        {
            TestBed.NewConfig();
            Assert.True(new AuthenticationManager().Authenticate(new AppUserCredentials { Username = "alice", Password = "alice-pass" }).IsAuthenticated);
        }

        [Fact]
        public void GetBackupRemoteReadsTheAgentFromTheRemoteDatacenter()
        {
            // Backup 7 in DC1 is expected to come back with its source agent read as well, whose
            // container is agent_21.
            var backup = CloudBackup.GetBackupRemote(7, "DC1");
            Assert.Equal(7, backup.ID);
            Assert.Equal("agent_21", backup.SourceMachine.ContainerName);
        }

        [Fact]
        public void GetBackupRemoteKeepsTheAgentHandedIn()
        {
            // An agent that is handed in must come back as SourceMachine as the very same object,
            // not as a fresh read.
            var agent = new MachineAgent { ID = 21 };
            Assert.Same(agent, CloudBackup.GetBackupRemote(7, "DC1", agent).SourceMachine);
        }

        [Fact]
        public void GetBackupReportRemoteReadsTheReportAndItsAgent()
        {
            // The report's source agent is expected to be read too, with account 1002.
            var report = CloudBackup.GetBackupReportRemote(7, "DC1");
            Assert.Equal(7, report.ID);
            Assert.Equal(1002, report.SourceMachine.CloudAccountId);
        }

        [Fact]
        public void GetBackupConfigurationRemoteReadsTheConfiguration()
        {
            Assert.Equal(3, CloudBackup.GetBackupConfigurationRemote(3, "DC1").ID);
        }

        [Fact]
        public void GetMachineAgentRemoteReadsTheAgent()
        {
            var agent = CloudBackup.GetMachineAgentRemote(21, "DC1");
            Assert.Equal(2, agent.UserDomainId);
            Assert.Equal("agent_21", agent.ContainerName);
        }

        [Fact]
        public void FailingCallThrowsDirectObjectReferenceError()
        {
            // Id 404 must give a DorrevioDirectObjectReferenceException whose inner exception is
            // exactly a DorrevioException; IsType rejects subclasses.
            var error = Assert.Throws<DorrevioDirectObjectReferenceException>(() => CloudBackup.GetBackupRemote(404, "DC1"));
            Assert.IsType<DorrevioException>(error.InnerException);
        }
    }
}
