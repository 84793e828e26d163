using System;
using System.Linq;
using System.Net;
using System.Security.Authentication;

using log4net;

using Dorrevio.Net.Models;
using Dorrevio.Net.Utility;
using static Dorrevio.Net.Utility.Extensions;

namespace Dorrevio.Service.ContainerAudit
{
    static class Extensions
    {
        /// <summary>
        /// The label is account::agentId::tail, where tail is the part of ContainerName after its
        /// last underscore, or the whole name if it has none. Example: account 12, agent 345 and
        /// ContainerName "vol_a_b" give "12::345::b"; with_stats appends " (10 objects, 2048
        /// bytes)".
        /// </summary>
        public static string TodoDesc(this MachineAgent agent, bool with_stats = false)
        {
            var agent_id = agent.ID;
            var acct = agent.CloudAccountId;
            var container_name = agent.ContainerName.Split("_").Last();
            var objects = agent.TotalObjectsInVolume;
            var size = agent.TotalStorage;

            var desc = $"{acct}::{agent_id}::{container_name}";
            if (with_stats) desc = $"{desc} ({objects} objects, {size} bytes)";

            return desc;
        }

        /// <summary>
        /// Returns true when the unwrapped exception is an AuthenticationException or the response
        /// code is 401, 403 or 497; anything else is left to propagate past RunScan's filter.
        /// </summary>
        public static bool IsAuthErr(this Exception ex)
        {
            var resp_code = ex.RespCode();

            // An auth exception can be:
            // - actually an AuthenticationException
            // - an HTTP 401
            // - an HTTP 403
            // - an HTTP 497
            return (ex.Unwrapped() is AuthenticationException) ||
                (resp_code == HttpStatusCode.Unauthorized) || // 401
                (resp_code == HttpStatusCode.Forbidden) || // 403
                (resp_code == (HttpStatusCode)497);
        }
    }
}
