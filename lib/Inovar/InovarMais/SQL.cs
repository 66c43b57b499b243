using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using Npgsql;

namespace InovarMais.Core.Shared
{
    /// <summary>The databases the program connects to; each one is a connection string and a SubSonic provider of the same name.</summary>
    public enum BdItem
    {
        Ident, Mensagens, basico, sase, efa, fmodulares, imagens, misi, pessoal, profissional, recorrentes, utilizadores,
        /// <summary>The billing database (customer accounts and their documents).</summary>
        FaturacaoTest,
        /// <summary>Other names: Membership is the accounts database (utilizadores), GLOBAL_ the school-wide one (Ident), Profissional the vocational one.</summary>
        Membership, GLOBAL_, Profissional
    }
}

namespace InovarMais.Core
{
    using InovarMais.Core.Shared;

    /// <summary>Connection strings per database and plain SQL on them.</summary>
    public static class SQL
    {
        private static readonly Dictionary<BdItem, string> connections = new Dictionary<BdItem, string>();

        public static void SetConnectionString(BdItem bd, string connectionString)
        {
            lock (connections) connections[bd] = connectionString;
            SubSonic.DataService.SetConnectionString(bd.ToString(), connectionString);
        }

        /// <summary>The string set for the database, else the Web.config connection string of its name (Mensagens is the Ident database).</summary>
        public static string GetConnectionString(BdItem bd)
        {
            if (bd == BdItem.Membership) return GetConnectionString(BdItem.utilizadores);
            if (bd == BdItem.GLOBAL_) return GetConnectionString(BdItem.Ident);
            if (bd == BdItem.Profissional) return GetConnectionString(BdItem.profissional);
            lock (connections)
            {
                if (connections.TryGetValue(bd, out var cs) && !string.IsNullOrWhiteSpace(cs)) return cs;
            }
            if (bd == BdItem.Ident && connections.TryGetValue(BdItem.Mensagens, out var ident)) return ident;
            return ConfigurationManager.ConnectionStrings[bd == BdItem.Mensagens ? "Ident" : bd.ToString()]?.ConnectionString;
        }

        public static bool CanConnectTo(BdItem bd)
        {
            var cs = GetConnectionString(bd);
            if (string.IsNullOrWhiteSpace(cs)) return false;
            try
            {
                using (var cnn = new NpgsqlConnection(cs)) { cnn.Open(); }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static NpgsqlConnection Open(BdItem bd)
        {
            var cnn = new NpgsqlConnection(GetConnectionString(bd));
            cnn.Open();
            return cnn;
        }

        /// <summary>A value passed under its own name (@name in the SQL).</summary>
        public static NpgsqlParameter Parameter(string name, object value) => new NpgsqlParameter(name, value ?? DBNull.Value);

        /// <summary>Runs a query and returns its rows; values are passed as @p0, @p1... (a Parameter under its own name).</summary>
        public static DataTable Q(BdItem bd, string sql, params object[] values)
        {
            using (var cnn = Open(bd))
            using (var cmd = Command(cnn, sql, values))
            using (var reader = cmd.ExecuteReader())
            {
                var table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        public static int Execute(BdItem bd, string sql, params object[] values)
        {
            using (var cnn = Open(bd))
            using (var cmd = Command(cnn, sql, values))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(BdItem bd, string sql, params object[] values)
        {
            using (var cnn = Open(bd))
            using (var cmd = Command(cnn, sql, values))
            {
                var value = cmd.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        private static NpgsqlCommand Command(NpgsqlConnection cnn, string sql, object[] values)
        {
            var cmd = new NpgsqlCommand(sql, cnn);
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is NpgsqlParameter named) cmd.Parameters.Add(named);
                else cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
