using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmGirteBD.Tests
{
    // Each test uses KNmGirte as a COM client does, against the stand-in server of stubs/.
    public class KNmGirteTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// The one fixture shared by every test here; Port and Output come from its single server
        /// process.
        /// </summary>
        private readonly StandInServer server;

        public KNmGirteTests(StandInServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Returns the instance even when login fails, so the test can check code and error; the
        /// caller disposes it.
        /// </summary>
        private KNmGirte Connect(string user, out int code, out object data, out string error)
        {
            KNmGirte girte = new KNmGirte();
            girte.Set_Appserver("localhost", server.Port);
            code = girte.ProgramLogin(new object[] { user, "secret" }, out data, out error);
            return girte;
        }

        private KNmGirte Login()
        {
            KNmGirte girte = Connect("ana", out int code, out _, out string error);
            Assert.Equal((0, ""), (code, error));
            return girte;
        }

        /// <summary>
        /// The first element is the SQL text and the rest are values bound to its ? marks in order.
        /// A statement that reads nothing gives a one-element array with the count of changed rows,
        /// as the insert test expects {1}.
        /// </summary>
        private static object[] Sql(KNmGirte girte, params object[] sql)
        {
            Assert.Equal(0, girte.EjecutarSQL(sql, out object rows, out string error));
            return (object[])rows;
        }

        [Fact]
        public void ConnectAndLogIn()
        {
            using KNmGirte girte = Connect("ana", out int code, out object data, out string error);

            // A successful login's data is the user followed by a session id.
            object[] session = (object[])data;
            Assert.Equal((0, "", "ana"), (code, error, session[0]));
            Assert.NotEmpty((string)session[1]);
        }

        [Fact]
        public void RefusedLoginAndUnreachableServerComeBackAsCodeAndText()
        {
            using KNmGirte refused = Connect("", out int code, out _, out string error);
            Assert.Equal((1, "Login refused: no user given"), (code, error));

            // The test expects a failed connection to come back as code 0, data 0 and an error
            // naming the address, not as an exception.
            KNmGirte unreachable = new KNmGirte();
            unreachable.Set_Appserver("localhost", "1");
            code = unreachable.ProgramLogin(new object[] { "ana", "secret" }, out object data, out error);
            Assert.Equal((0, 0), (code, data));
            Assert.Contains("Could not connect to net.tcp://localhost:1/", error);
        }

        [Fact]
        public void ReadsThroughProviders()
        {
            using KNmGirte girte = Login();
            Sql(girte, "CREATE TABLE leidos (id INTEGER, nombre TEXT)");
            Sql(girte, "INSERT INTO leidos VALUES (1, 'Ana'), (2, 'Luis')");
            // Params starts as DBNull.Value; after the call the test expects it to read as an
            // empty string.
            object parameters = DBNull.Value, ownerData = null;

            // Contains, not Equal, because tables made by the other tests share the same database.
            Assert.Contains("leidos", ((string)girte.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "id", "nombre" }, girte.AS_GetParams("leidos", ref ownerData));
            object rows = girte.AS_GetRecords("leidos", 1, out int count, 0, null, ref parameters, ref ownerData);
            // Count 1 keeps only the first row, and SQLite INTEGER values come back as long, hence
            // 1L.
            Assert.Equal(new object[] { new object[] { 1L, "Ana" } }, rows);
            Assert.Equal((1, ""), (count, parameters));
        }

        [Fact]
        public void GetRecordsSendsSingleOrArrayParamsWithItsCommandText()
        {
            using KNmGirte girte = Login();
            Sql(girte, "CREATE TABLE filtrados (id INTEGER, nombre TEXT)");
            Sql(girte, "INSERT INTO filtrados VALUES (1, 'Ana'), (2, 'Luis'), (3, 'Eva')");
            // A single value is bound as one parameter and an array as one parameter per element.
            object single = 2, both = new object[] { 1, 3 }, ownerData = null;

            Assert.Equal(new object[] { new object[] { "Luis" } },
                girte.AS_GetRecords("filtrados", -1, out int count, 0, "SELECT nombre FROM filtrados WHERE id = ?", ref single, ref ownerData));
            Assert.Equal(new object[] { new object[] { "Ana" }, new object[] { "Eva" } },
                girte.AS_GetRecords("filtrados", -1, out count, 0, "SELECT nombre FROM filtrados WHERE id IN (?, ?)", ref both, ref ownerData));
            // Ids 1 and 3 match two rows, and the array passed as Params reads as an empty string
            // after the call.
            Assert.Equal((2, ""), (count, both));
        }

        [Fact]
        public void WritesAndActsThroughProviders()
        {
            using KNmGirte girte = Login();
            Sql(girte, "CREATE TABLE escritos (id TEXT PRIMARY KEY, nombre TEXT)");
            object ownerData = null, parameters = new object[] { "Eva", "b" };

            // With no failed rows, the test expects DBNull.Value as the result and an error count
            // of 0.
            Assert.Equal(DBNull.Value, girte.AS_ApplyUpdates("escritos", new object[] { new object[] { "a", "Ana" }, new object[] { "b", "Luis" } }, 0, out int errors, ref ownerData));
            Assert.Equal(0, errors);
            girte.AS_Execute("escritos", "UPDATE escritos SET nombre = ? WHERE id = ?", ref parameters, ref ownerData);
            // AS_Execute hands back in Params the number of rows changed: the UPDATE matches only
            // id b.
            Assert.Equal(1, parameters);
            // RowRequest matches the key against the table's first column and returns the first
            // matching row.
            Assert.Equal(new object[] { "b", "Eva" }, girte.AS_RowRequest("escritos", "b", 0, ref ownerData));
            // DataRequest returns every row whose first column is in the list; z matches nothing,
            // so only the a row comes back.
            Assert.Equal(new object[] { new object[] { "a", "Ana" } }, girte.AS_DataRequest("escritos", new object[] { "a", "z" }));
        }

        [Fact]
        public void ApplyUpdatesErrorsAndDataRequestOfDBNull()
        {
            using KNmGirte girte = Login();
            Sql(girte, "CREATE TABLE claves (id TEXT PRIMARY KEY)");
            object ownerData = null;

            // Both rows share the key "", so the first insert succeeds and the second breaks the
            // primary key. The count is 1 and the result holds one message per failed row.
            object failed = girte.AS_ApplyUpdates("claves", new object[] { new object[] { "" }, new object[] { "" } }, 0, out int errors, ref ownerData);
            Assert.Equal(1, errors);
            Assert.Contains("UNIQUE", (string)((object[])failed)[0]);
            // The test expects DBNull.Value to reach the server as a single empty-string key,
            // which matches the one row inserted.
            Assert.Equal(new object[] { new object[] { "" } }, girte.AS_DataRequest("claves", DBNull.Value));
        }

        [Fact]
        public void KactusCalls()
        {
            using KNmGirte girte = Login();

            // Generic echoes its input and returns its length.
            Assert.Equal(2, girte.Generic(new object[] { 7, "x" }, out object echoed));
            Assert.Equal(new object[] { 7, "x" }, echoed);
            // DBNull.Value arrives as a one-element array holding an empty string, so the length
            // is 1.
            Assert.Equal(1, girte.Generic(DBNull.Value, out echoed));
            Assert.Equal(new object[] { "" }, echoed);
            Assert.InRange(girte.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // The company set here is kept for the session and used below in each path as
            // /company/code/params, so P1 with q gives /ACME/P1/q.
            girte.AsignaEmpresa(new object[] { "ACME" });
            girte.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "q", "U", "ana", out object paths);
            Assert.Equal(new object[] { "/ACME/P1/q", "/ACME/P2/q" }, paths);
            Assert.Equal(3, girte.GenerarRMT(new object[] { 1, 2, 3 }));
            girte.ActualizarSalidas("NMP01");
            // ActualizarSalidas returns nothing, so the test looks for the line the server
            // printed.
            Assert.Contains("Exit of program NMP01", server.Output);
        }

        [Fact]
        public void RunsSqlOnTheServer()
        {
            using KNmGirte girte = Login();
            Sql(girte, "CREATE TABLE ejecutados (id INTEGER, nombre TEXT)");

            Assert.Equal(new object[] { 1 }, Sql(girte, "INSERT INTO ejecutados VALUES (?, ?)", 5, "Eva"));
            Assert.Equal(new object[] { new object[] { 5L, "Eva" } }, Sql(girte, "SELECT * FROM ejecutados"));
            // An SQL error comes back as code 1 with SQLite's message, not as an exception.
            Assert.Equal(1, girte.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out object rows, out string error));
            Assert.Contains("no such table: nada", error);
        }

        [Fact]
        public void ServerFaultReachesTheCallerAsComException()
        {
            using KNmGirte girte = new KNmGirte();
            girte.Set_Appserver("localhost", server.Port);

            // No ProgramLogin was made, so the server faults and the fault text becomes the
            // COMException message.
            COMException e = Assert.Throws<COMException>(() => girte.Generic(new object[] { 1 }, out _));
            Assert.Equal("Session not logged in: call ProgramLogin first", e.Message);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            KNmGirte girte = Login();
            girte.Dispose();

            // After Dispose, a call fails as a COMException whose message names
            // ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => girte.GenerarRMT(new object[] { 1 })).Message);
        }

        [Fact]
        public void LostSessionLogsInAgainOrAnswersInactivity()
        {
            // Not in a using statement because the test disposes it itself at the end.
            KNmGirte girte = Login();
            using KNmGirte refused = Connect("", out _, out _, out _);
            // Killing and restarting the server ends both sessions and gives it a new, empty
            // database.
            server.Restart();

            // The test expects the logged-in client to log in again by itself, so the query still
            // gives {{2L}}.
            Assert.Equal(new object[] { new object[] { 2L } }, Sql(girte, "SELECT 1 + 1"));
            // The refused client's empty user fails the new login, and that login error comes back
            // as a COMException.
            Assert.Equal("Login refused: no user given", Assert.Throws<COMException>(() => refused.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _)).Message);

            server.Restart();
            // After a second restart the test expects each of two calls in a row to end with the
            // inactivity message rather than logging in again.
            for (int call = 0; call < 2; call++)
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => girte.Generic(new object[] { 1 }, out _)).Message);
            girte.Dispose();
        }
    }
}
