using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using TELNELIO.ConnectionHelper;
using Xunit;

// DALConnectionManager's settings are static, so test classes take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELNELIO.Tests
{
    /// <summary>
    /// A fresh SafetyRally database in a temporary folder, made through the SQL Server stand-in by
    /// CREATE DATABASE and db/SafetyRally.sql run in it batch by batch, with DALConnectionManager
    /// pointed at it.
    /// </summary>
    public sealed class DatabaseFixture : IDisposable
    {
        public DatabaseFixture()
        {
            Server = Path.Combine(Path.GetTempPath(), "safetyrally-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Server);
            var master = new SqlConnection("Data Source=" + Server);
            master.Open();
            new SqlCommand("CREATE DATABASE [SafetyRally]", master).ExecuteNonQuery();
            master.Close();
            string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SafetyRally.sql"));
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                if (batch.Trim().Length > 0) Execute(batch);
            Use();
        }

        public string Server { get; }

        /// <summary>Points the DAL at this fixture's database (test classes run one after another).</summary>
        public void Use()
        {
            DALConnectionManager.ServerName = Server;
            DALConnectionManager.DatabaseName = "SafetyRally";
        }

        public void Execute(string sql)
        {
            var connection = new SqlConnection("Data Source=" + Server + ";Initial Catalog=SafetyRally");
            connection.Open();
            try { new SqlCommand(sql, connection).ExecuteNonQuery(); }
            finally { connection.Close(); }
        }

        public void Dispose()
        {
            Directory.Delete(Server, true);
        }
    }

}
