using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;
using Xunit;
using Dorrevio.Net.Settings;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorrevio.Tests
{
    /// <summary>
    /// Starts the stand-in once, and gives each test a new database with the sample rows and a
    /// copy of the shipped config that points at both.
    /// </summary>
    static class TestBed
    {
        static readonly Lazy<string> standin = new Lazy<string>(() =>
        {
            var url = $"http://127.0.0.1:{FreePort()}";
            Standin.Start(url + "/", Path.Combine(AppContext.BaseDirectory, "sample.json"));
            return url;
        });

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewConfig()
        {
            var dir = Directory.CreateTempSubdirectory("dorrevio").FullName;
            var db = Path.Combine(dir, "audit.db");
            // The schema and sample scripts run as one command, schema first, so the tables exist
            // before the rows are inserted.
            Execute($"Data Source={db}", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")) +
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sample.sql")));
            var config = Path.Combine(dir, "audit.yaml");
            // Only the exact default URL and data source text are replaced, and text that does not
            // match is left as it is.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "audit.yaml"))
                .Replace("http://127.0.0.1:8088", standin.Value).Replace("Data Source=audit.db", $"Data Source={db}"));
            YamlConfManager.LoadYamlConfiguration(config);
            return config;
        }

        /// <summary>
        /// The snapshots recorded, as "agent objects bytes".
        /// </summary>
        public static List<string> Snapshots()
        {
            // Joining the columns with spaces gives one string per row, and ordering by agent
            // keeps the list order stable between runs.
            return Execute(AppSetting.Settings[WEBSITE_SETTING.DATABASE_CONNECTION.ToString()],
                "SELECT machine_agent_id || ' ' || total_objects || ' ' || total_bytes FROM container_snapshots ORDER BY machine_agent_id");
        }

        static List<string> Execute(string connectionString, string sql)
        {
            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                var rows = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the first column is read, and commands that return no rows, such as
                        // the setup scripts, give an empty list.
                        rows.Add(reader.GetString(0));
                    }
                }
                return rows;
            }
        }
    }
}
