namespace KNmAsnivBD.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Xunit;

    // Arranca con mono el stand-in del servidor de aplicaciones; se detiene al cerrar su entrada
    public sealed class Servidor : IDisposable
    {
        readonly Process proceso;

        /// <summary>
        /// Port 18523 is not the stub's own default of 8523; the idle limit is 600 seconds.
        /// </summary>
        public Servidor() : this("18523", "600") { }

        internal Servidor(string puerto, string inactividad)
        {
            // The path climbs four folders from the test output directory to the built stub, and
            // the arguments follow in the order the stub's Main reads them: port, then idle
            // seconds.
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/AppServer/bin/AppServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + puerto + " " + inactividad) { RedirectStandardInput = true, RedirectStandardOutput = true });
            // The stub prints its one line only after its host is open, so this read blocks until
            // the port is listening.
            proceso.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // The stub loops on ReadLine until end of input and then closes its host, so closing
            // stdin stops it; WaitForExit then waits for the process to end.
            proceso.StandardInput.Close();
            proceso.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit builds one Servidor for the whole class and disposes it after the last test.
    /// </summary>
    public class KNmAsnivTests : IClassFixture<Servidor>
    {
        /// <summary>
        /// Each test gets its own client and session, logged in as ana with success asserted; the
        /// port defaults to the fixture's server.
        /// </summary>
        static KNmAsniv Conectar(string puerto = "18523")
        {
            KNmAsniv appServer = new KNmAsniv();
            appServer.Set_Appserver("localhost", puerto);
            object dataOut;
            string txtError;
            Assert.Equal(0, appServer.ProgramLogin(new object[] { "ana" }, out dataOut, out txtError));
            return appServer;
        }

        static object[] Sql(KNmAsniv appServer, string sql, params object[] parametros)
        {
            object dataOut;
            string stError;
            // The statement goes first and its bind parameters follow, which is how the stub
            // splits pDataIN.
            Assert.Equal(0, appServer.EjecutarSQL(new object[] { sql }.Concat(parametros).ToArray(), out dataOut, out stError));
            return (object[])dataOut;
        }

        static object[] Registros(KNmAsniv appServer, string proveedor)
        {
            int recsOut;
            object parametros = System.DBNull.Value, ownerData = null;
            // Count -1 and a null command ask for every row of the provider's table.
            return (object[])appServer.AS_GetRecords(proveedor, -1, out recsOut, 0, null, ref parametros, ref ownerData);
        }

        [Fact]
        public void ProgramLogin_DevuelveLosDatosDelServidorOElError()
        {
            KNmAsniv appServer = new KNmAsniv();
            appServer.Set_Appserver("localhost", "18523");
            object dataOut;
            string txtError;
            Assert.Equal(0, appServer.ProgramLogin(new object[] { "ana" }, out dataOut, out txtError));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, appServer.ProgramLogin(new object[] { "" }, out dataOut, out txtError));
            Assert.Equal("Usuario no informado", txtError);

            // Nothing listens on 18599: the test expects the failed connection to come back as
            // return value 0 with the endpoint address in txtError, not as an exception.
            appServer.Set_Appserver("localhost", "18599");
            Assert.Equal(0, appServer.ProgramLogin(new object[] { "ana" }, out dataOut, out txtError));
            Assert.Contains("net.tcp://localhost:18599/KNmAsnivWCF", txtError);
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilasOElErrorDeSQLite()
        {
            KNmAsniv appServer = Conectar();
            Sql(appServer, "create table sql_t(a, b)");
            Sql(appServer, "insert into sql_t values (?, ?)", 1, "x");
            // SQLite reads the integer back as a 64-bit value, hence 1L although 1 was bound.
            Assert.Equal(new object[] { new object[] { 1L, "x" } }, Sql(appServer, "select * from sql_t where a = ?", 1));

            object dataOut;
            string stError;
            Assert.Equal(1, appServer.EjecutarSQL(new object[] { "selec 1" }, out dataOut, out stError));
            Assert.Contains("syntax error", stError);
        }

        [Fact]
        public void AS_GetRecords_PorProveedorOPorComando()
        {
            KNmAsniv appServer = Conectar();
            Sql(appServer, "create table rec_t(a, b)");
            Sql(appServer, "insert into rec_t values (1, 'x'), (2, 'y'), (3, 'z')");
            int recsOut;
            object parametros = System.DBNull.Value, ownerData = null;
            // The stub falls back to "select * from rec_t" only when CommandText is empty, so this
            // call relies on the null reaching it as an empty string.
            object filas = appServer.AS_GetRecords("rec_t", -1, out recsOut, 0, null, ref parametros, ref ownerData);
            Assert.Equal(3, recsOut);
            Assert.Equal(new object[] { 1L, "x" }, ((object[])filas)[0]);
            Assert.Equal("", parametros);

            parametros = new object[] { 1 };
            // Of the rows with a > 1, ordered y then z, Count 1 keeps only the first, so RecsOut
            // is 1.
            filas = appServer.AS_GetRecords("rec_t", 1, out recsOut, 0, "select b from rec_t where a > ? order by a", ref parametros, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { new object[] { "y" } }, filas);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_EscribeLasFilasYCuentaLasQueFallan()
        {
            KNmAsniv appServer = Conectar();
            Sql(appServer, "create table upd_t(a primary key, b)");
            int errores;
            object ownerData = null;
            // Column a is the primary key and the stub writes with insert or replace, so the
            // second row replaces the first: no error, and only (1, "y") remains.
            object resultado = appServer.AS_ApplyUpdates("upd_t", new object[] { new object[] { 1, "x" }, new object[] { 1, "y" } }, -1, out errores, ref ownerData);
            // The stub answers null when nothing failed; the test expects that to arrive as
            // DBNull.Value.
            Assert.Equal(System.DBNull.Value, resultado);
            Assert.Equal(0, errores);
            Assert.Equal(new object[] { new object[] { 1L, "y" } }, Registros(appServer, "upd_t"));

            // One value for a two-column table makes SQLite fail; the stub keeps the message and,
            // with MaxErrors -1, does not stop early.
            resultado = appServer.AS_ApplyUpdates("upd_t", new object[] { new object[] { 2 } }, -1, out errores, ref ownerData);
            Assert.Equal(1, errores);
            Assert.Contains("2 columns but 1 values", (string)((object[])resultado)[0]);
        }

        [Fact]
        public void LlamadasDeProveedor()
        {
            KNmAsniv appServer = Conectar();
            Sql(appServer, "create table prov_t(a, b)");
            object parametros = new object[] { 1, "x" }, ownerData = null;
            appServer.AS_Execute("prov_t", "insert into prov_t values (?, ?)", ref parametros, ref ownerData);
            // The stub returns the number of changed rows in Params, here 1.
            Assert.Equal(1, parametros);

            // Contains is used because the shared database also holds tables from other tests.
            Assert.Contains("prov_t", (object[])appServer.AS_GetProviderNames());
            Assert.Equal(new object[] { "a", "b" }, appServer.AS_GetParams("prov_t", ref ownerData));
            // Rowid 1 is the first row inserted into the new table.
            Assert.Equal(new object[] { 1L, "x" }, appServer.AS_RowRequest("prov_t", 1, 0, ref ownerData));
            Assert.Equal(new object[] { new object[] { 1L, "x" } }, appServer.AS_DataRequest("prov_t", new object[] { 1 }));
            // The stub matches Data's first element against column a; a DBNull key is expected to
            // match no row.
            Assert.Empty((object[])appServer.AS_DataRequest("prov_t", System.DBNull.Value));
        }

        [Fact]
        public void LlamadasDeSesion()
        {
            KNmAsniv appServer = Conectar();
            object dataOut;
            // The company is kept per session, and Generic returns the user and the company ahead
            // of the data sent.
            appServer.AsignaEmpresa(new object[] { "E01" });
            Assert.Equal(0, appServer.Generic(new object[] { "p" }, out dataOut));
            Assert.Equal(new object[] { "ana", "E01", "p" }, dataOut);
            appServer.Generic(System.DBNull.Value, out dataOut);
            // A DBNull input is expected to arrive as one empty-string element.
            Assert.Equal(new object[] { "ana", "E01", "" }, dataOut);

            Assert.InRange(appServer.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            appServer.ActualizarSalidas("NM001");
            // The stub stores the code together with the session's user.
            Assert.Contains(new object[] { "NM001", "ana" }, Registros(appServer, "salidas"));

            Sql(appServer, "insert into programas values ('NM002', '/kactus/nm002')");
            // An unknown code gets an empty path, so the output keeps the input's length and
            // order.
            appServer.BuscarPathProgramaArreglo(new object[] { "NM002", "XX" }, "", "", "", out dataOut);
            Assert.Equal(new object[] { "/kactus/nm002", "" }, dataOut);

            // The stub joins the values with "|" into one column: NM003 and 2 become NM003|2.
            Assert.Equal(0, appServer.GenerarRMT(new object[] { "NM003", 2 }));
            Assert.Contains(new object[] { "NM003|2" }, Registros(appServer, "rmt"));
        }

        [Fact]
        public void ProveedorDesconocido_DaCOMExceptionConElMensajeDelServidor()
        {
            KNmAsniv appServer = Conectar();
            object ownerData = null;
            // The stub does not catch the SQLite error from selecting a missing table, and its
            // error handler sends the message as a fault, which the client is expected to raise as
            // COMException.
            COMException ex = Assert.Throws<COMException>(() => appServer.AS_GetParams("no_existe", ref ownerData));
            Assert.Contains("no such table: no_existe", ex.Message);
        }

        [Fact]
        public void SesionCaida_SeIngresaDeNuevoConElLoginGuardado()
        {
            // This separate server has a 1-second idle limit, so each 2-second wait makes it abort
            // the session.
            using (new Servidor("18524", "1"))
            {
                KNmAsniv appServer = Conectar("18524");
                Thread.Sleep(2000);
                // The session was dropped, so this call is expected to succeed only after the
                // client logs in again with the saved login; rmt is empty in this fresh process.
                Assert.Empty(Registros(appServer, "rmt"));
                Thread.Sleep(2000);
                Assert.Equal(new object[] { new object[] { 1L } }, Sql(appServer, "select 1"));

                object dataOut;
                string txtError;
                // The refused login with an empty user becomes the saved login, so after the next
                // drop the re-login fails and its message is expected to surface as the
                // COMException.
                appServer.ProgramLogin(new object[] { "" }, out dataOut, out txtError);
                Thread.Sleep(2000);
                COMException ex = Assert.Throws<COMException>(() => Registros(appServer, "programas"));
                Assert.Equal("Usuario no informado", ex.Message);
            }
        }

        [Fact]
        public void Dispose_CierraLaSesion()
        {
            KNmAsniv appServer = Conectar();
            appServer.Dispose();
            // After Dispose the session is expected to be closed, so any further call throws.
            Assert.Throws<COMException>(() => appServer.BuscarFechaServidor());
        }
    }
}
