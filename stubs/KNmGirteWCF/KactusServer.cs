// Stand-in for the Kactus application server: one instance a session, every answer computed from the
// call's input over one in-memory SQLite database for the process; a Midas provider is a table of it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using ComBridge.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmGirteWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KactusServer : IAppServiceWcf
    {
        private static readonly SqliteConnection Database = Open();
        private readonly string session = Guid.NewGuid().ToString();
        private bool loggedIn;
        private object company;

        private static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        private static string Show(object value)
        {
            object[] items = value as object[];
            return items != null ? "{" + string.Join(", ", items.Select(Show)) + "}" : value == null ? "null" : value.ToString();
        }

        // Prints the call with the values it got; any call but ProgramLogin needs a logged in session.
        private void Call(string operation, params object[] values)
        {
            Console.WriteLine(operation + " " + Show(values));
            if (!loggedIn)
                throw new FaultException("Session not logged in: call ProgramLogin first");
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static long TotalChanges()
        {
            using (SqliteCommand command = new SqliteCommand("SELECT total_changes()", Database))
                return (long)command.ExecuteScalar();
        }

        // Runs sql with args bound to its ? in order: the rows it reads, or null and the rows changed.
        private static object[] Run(string sql, object[] args, out int changed)
        {
            lock (Database)
            using (SqliteCommand command = new SqliteCommand(sql, Database))
            {
                long before = TotalChanges();
                foreach (object arg in args)
                    command.Parameters.Add(new SqliteParameter { Value = arg });
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    List<object> rows = new List<object>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        rows.Add(row);
                    }
                    changed = (int)(TotalChanges() - before);
                    return reader.FieldCount > 0 ? rows.ToArray() : null;
                }
            }
        }

        private static object[] Query(string sql, params object[] args)
        {
            int changed;
            return Run(sql, args, out changed);
        }

        private static string[] Columns(string provider)
        {
            lock (Database)
            using (SqliteCommand command = new SqliteCommand("SELECT * FROM " + Quote(provider) + " LIMIT 0", Database))
            using (SqliteDataReader reader = command.ExecuteReader())
                return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
        }

        private static object[] Matching(string provider, object[] keys)
        {
            string marks = string.Join(", ", keys.Select(key => "?"));
            return Query("SELECT * FROM " + Quote(provider) + " WHERE " + Quote(Columns(provider)[0]) + " IN (" + marks + ")", keys);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Show(pDataIN));
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = null;
                pStError = "Login refused: no user given";
                return 1;
            }
            loggedIn = true;
            pDataOUT = new object[] { user, session };
            pStError = "";
            return 0;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames");
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName, OwnerData);
            return Columns(ProviderName).Cast<object>().ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            object[] rows = CommandText != "" ? Query(CommandText, Params) : Query("SELECT * FROM " + Quote(ProviderName));
            if (Count >= 0)
                rows = rows.Take(Count).ToArray();
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            List<object> errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + Quote(ProviderName) + " VALUES (" + string.Join(", ", row.Select(value => "?")) + ")", row);
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
            return Matching(ProviderName, new[] { Row }).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName, Data);
            return Matching(ProviderName, Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
            int changed;
            Run(CommandText, Params as object[] ?? new[] { Params }, out changed);
            Params = changed;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN);
            company = pDataIN[0];
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(code => (object)("/" + company + "/" + code + "/" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
            Console.WriteLine("Exit of program " + pStCodProg + " recorded");
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN);
            try
            {
                int changed;
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out changed) ?? new object[] { changed };
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }
    }
}
