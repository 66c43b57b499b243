// Stand-in for SubSonic (NuGet serves none): connection strings per provider name and opened Npgsql connections.
using System;
using System.Collections.Concurrent;
using System.Configuration;
using Npgsql;

namespace SubSonic
{
    public static class DataService
    {
        static readonly ConcurrentDictionary<string, string> connectionStrings =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void SetConnectionString(string providerName, string connectionString)
        {
            connectionStrings[providerName ?? ""] = connectionString;
        }

        public static string GetConnectionString(string providerName)
        {
            if (connectionStrings.TryGetValue(providerName ?? "", out var cs) && !string.IsNullOrEmpty(cs)) return cs;
            cs = providerName == null ? null : ConfigurationManager.ConnectionStrings[providerName]?.ConnectionString;
            if (string.IsNullOrEmpty(cs))
                throw new InvalidOperationException(
                    $"SubSonic: no connection string for provider '{providerName}' (call DataService.SetConnectionString or add it to <connectionStrings>).");
            return cs;
        }

        public static NpgsqlConnection OpenConnection(string providerName)
        {
            var connection = new NpgsqlConnection(GetConnectionString(providerName));
            try { connection.Open(); }
            catch { connection.Dispose(); throw; }
            return connection;
        }
    }
}
