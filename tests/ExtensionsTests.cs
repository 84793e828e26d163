using System;
using System.Collections.Specialized;
using System.Net;
using System.Security.Authentication;
using Xunit;
using Dorrevio.Net.DataAccessException;
using Dorrevio.Net.ExternalAPIs;
using Dorrevio.Net.Models;
using Dorrevio.Service.ContainerAudit;

namespace Dorrevio.Tests
{
    public class ExtensionsTests
    {
        /// <summary>
        /// What a ServiceRequest throws for a call answered with the status.
        /// </summary>
        static DorrevioException Failed(int status)
        {
            var url = $"http://127.0.0.1:{TestBed.FreePort()}/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Only the first request is answered, with the status and an empty body. The
                // listener is disposed when the using block ends, after the call has returned or
                // thrown.
                listener.GetContextAsync().ContinueWith(t =>
                {
                    t.Result.Response.StatusCode = status;
                    t.Result.Response.Close();
                });
                var call = new ServiceRequest(new Uri(url), HttpVerbs.GET, new NameValueCollection());
                call.CreateRequest();
                // GetResponse turns a non-success status into a WebException, which MakeRequest
                // wraps because throwOnError is true.
                return Assert.Throws<DorrevioException>(() => call.MakeRequest<object>(true));
            }
        }

        [Theory]
        [InlineData(401, true)]
        [InlineData(403, true)]
        [InlineData(497, true)]
        [InlineData(404, false)]
        public void IsAuthErrTellsAuthFailuresByStatus(int status, bool expected)
        {
            // 401, 403 and 497 are expected to count as auth errors, and 404 is not.
            Assert.Equal(expected, Failed(status).IsAuthErr());
        }

        [Fact]
        public void WrappedAuthenticationExceptionIsAuthErr()
        {
            // IsAuthErr must also be true with no HTTP response involved, when the cause is an
            // AuthenticationException wrapped in a DorrevioException.
            Assert.True(new DorrevioException("wrapped", new AuthenticationException()).IsAuthErr());
        }

        [Fact]
        public void TodoDescShowsAccountAgentAndContainerTail()
        {
            var agent = new MachineAgent { ID = 7, CloudAccountId = 1001, ContainerName = "backup_agent_7", TotalObjectsInVolume = 2, TotalStorage = 350 };
            // For ID 7 with container backup_agent_7 in account 1001, the text is the account
            // followed by 7 twice. with_stats appends the object and byte totals in parentheses.
            Assert.Equal("1001::7::7", agent.TodoDesc());
            Assert.Equal("1001::7::7 (2 objects, 350 bytes)", agent.TodoDesc(with_stats: true));
        }
    }
}
