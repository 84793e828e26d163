// Example host for CloudBackup: loads the YAML config, signs in, and prints what each call reads
// from the backup API of the datacenter.
// Run: dotnet run examples/CloudBackupExample.cs -- CONFIG USER PASSWORD DATACENTER BACKUP_ID CONFIGURATION_ID
#:project ../Dorrevio.Net.SiblingAPIs
#:property PublishAot=false
using System;
using Newtonsoft.Json;
using Dorrevio.Net.Managers.Authentication;
using Dorrevio.Net.Models.Security.Authentication;
using Dorrevio.Net.Settings;
using Dorrevio.Net.SiblingAPIs;

YamlConfManager.LoadYamlConfiguration(args[0]);
var ticket = new AuthenticationManager().Authenticate(new AppUserCredentials { Username = args[1], Password = args[2] });
Console.WriteLine($"Signed in: {ticket.IsAuthenticated}");
var datacenter = args[3];
var backupId = int.Parse(args[4]);
var report = CloudBackup.GetBackupReportVMRemote(backupId, datacenter);
Print("GetBackupReportVMRemote", report);
Print("GetBackupRemote", CloudBackup.GetBackupRemote(backupId, datacenter));
Print("GetBackupReportRemote", CloudBackup.GetBackupReportRemote(backupId, datacenter));
Print("GetBackupConfigurationRemote", CloudBackup.GetBackupConfigurationRemote(int.Parse(args[5]), datacenter));
Print("GetMachineAgentRemote", CloudBackup.GetMachineAgentRemote(report.MachineAgentId, datacenter));

static void Print(string call, object result)
{
    Console.WriteLine($"{call}: {JsonConvert.SerializeObject(result)}");
}
