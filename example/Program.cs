/*
 * Creates an empty database under a temporary folder and builds its schema from a script shipped
 * beside the program. It then points the DAL at that database, stores two banks and one cheque,
 * and prints every stored row. The order matters: the schema must exist and the connection
 * settings must be set before the first DAL call.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using SRODL.ClassDefinition.Recibos;
using TELNELIO.ConnectionHelper;
using TELNELIO.Recibos;

namespace TELNELIO.Example
{
    /// <summary>
    /// Makes the SafetyRally database through the SQL Server stand-in, keeps two banks and a cheque
    /// through the DAL, and prints what it reads back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Removing and recreating the folder means each run starts without the previous run's
            // database files.
            string server = Path.Combine(Path.GetTempPath(), "safetyrally-example");
            if (Directory.Exists(server)) Directory.Delete(server, true);
            Directory.CreateDirectory(server);

            // This connection names no catalog, because it is only used to create the database.
            var master = new SqlConnection("Data Source=" + server);
            master.Open();
            new SqlCommand("CREATE DATABASE [SafetyRally]", master).ExecuteNonQuery();
            master.Close();

            var connection = new SqlConnection("Data Source=" + server + ";Initial Catalog=SafetyRally");
            connection.Open();
            string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SafetyRally.sql"));
            // GO is a batch separator, not SQL, so the script is cut at every line holding only
            // GO, in any case and with optional surrounding spaces. Multiline lets ^ and $ match
            // at each line.
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                if (batch.Trim().Length > 0) new SqlCommand(batch, connection).ExecuteNonQuery();
            connection.Close();

            // The DAL classes take their connection from these static settings.
            DALConnectionManager.ServerName = server;
            DALConnectionManager.DatabaseName = "SafetyRally";

            new DALBanco(new Banco { Nome = "Caixa Geral de Depósitos" }).Insert();
            new DALBanco(new Banco { Nome = "Banco BPI" }).Insert();
            foreach (IBanco banco in new DALBanco(null).GetAllObjects())
                Console.WriteLine("Banco {0}: {1}", banco.BancoID, banco.Nome);

            new DALCheque(new Cheque
            {
                Numero = "0012345", BancoID = 2, Valor = 250, Titular = "Equipa Norte",
                Data = new DateTime(2026, 12, 1), DataEntrega = DateTime.MinValue, DataRecepcao = new DateTime(2026, 12, 2), Obs = "caução",
            }).Insert();
            // The {3:0.00} format prints a value of 250 with two decimals, using the current
            // culture's separator.
            foreach (ICheque cheque in new DALCheque(null).GetAllObjects())
                Console.WriteLine("Cheque {0}: n.º {1} do banco {2}, {3:0.00} EUR, titular {4}, de {5:yyyy-MM-dd}",
                    cheque.ChequeID, cheque.Numero, cheque.BancoID, cheque.Valor, cheque.Titular, cheque.Data);
        }
    }
}
