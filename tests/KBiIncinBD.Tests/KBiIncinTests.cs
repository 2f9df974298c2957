/*
 * xUnit tests that drive KBiIncin through IKBiIncin and IAppServer against the KBiIncinServer
 * process kept by the Servidor fixture, which every test in the class shares. Conectar gives a
 * logged-in client, and Sql runs a statement and asserts that it succeeded. All tests share one
 * in-memory database, so each test uses its own table names. UnaVez and the restart tests call
 * Reiniciar, which leaves later tests an empty database holding only SALIDAS and RMT.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using Xunit;

namespace KBiIncinBD.Tests
{
    public class KBiIncinTests : IClassFixture<Servidor>
    {
        readonly Servidor servidor;
        /// <summary>
        /// xUnit builds a new class instance for each test, so these out and ref targets never
        /// carry values between tests.
        /// </summary>
        object datos, ownerData;
        string error;
        int registros;

        public KBiIncinTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// The login status is not checked. With an empty key the login fails with "Falta la
        /// clave", and the session test relies on that.
        /// </summary>
        KBiIncin Conectar(string clave = "secreto")
        {
            KBiIncin incin = new KBiIncin();
            incin.Set_Appserver("127.0.0.1", servidor.Puerto);
            incin.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
            return incin;
        }

        object[] Sql(IKBiIncin incin, string sql)
        {
            // A nonzero status stops the test right here. Rows come back as an object[] of
            // object[].
            Assert.Equal(0, incin.EjecutarSQL(new object[] { sql }, out datos, out error));
            return (object[])datos;
        }

        // The client gives up on a call whose insert keeps the server busy for seconds: the caller hears of the timeout, and the insert runs once.
        void UnaVez(KBiIncin incin, Action llamada)
        {
            // Opened before the slow call, because once a call has been dropped, new connections
            // are lost until the server restarts.
            KBiIncin otro = Conectar();
            // The trigger makes each insert into LENTA count a recursive series up to 5,000,000,
            // which keeps the server busy.
            Sql(incin, "CREATE TABLE LENTA (A); CREATE VIEW CUENTA AS WITH RECURSIVE C(X) AS (SELECT 1 UNION ALL SELECT X + 1 FROM C WHERE X < 5000000) SELECT count(*) FROM C; "
                + "CREATE TRIGGER ESPERA AFTER INSERT ON LENTA BEGIN SELECT * FROM CUENTA; END");
            ((IContextChannel)typeof(KBiIncin).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(incin)).OperationTimeout = TimeSpan.FromSeconds(0.25);
            // The timeout must reach the caller as a COMException whose message starts with the
            // TimeoutException type name.
            Assert.StartsWith("System.TimeoutException", Assert.Throws<COMException>(llamada).Message);
            // The server runs statements one at a time under a lock, so this count waits for the
            // slow insert to end. A result of 1 (SQLite counts come back as long) shows the insert
            // was not repeated.
            Assert.Equal(new object[] { new object[] { 1L } }, Sql(otro, "SELECT count(*) FROM LENTA"));
            // Mono's listener loses each new connection while the dropped call's channel is still open; a new server takes them at once.
            servidor.Reiniciar();
        }

        [Fact]
        public void ProgramLogin_entra_o_devuelve_el_error()
        {
            IKBiIncin incin = new KBiIncin();
            incin.Set_Appserver("127.0.0.1", servidor.Puerto);
            // The first login succeeds and echoes the user. A second login with an empty key gives
            // status 1 and the server's message.
            Assert.Equal(0, incin.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            Assert.Equal("ana", ((object[])datos)[0]);
            Assert.Equal(1, incin.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Falta la clave", error);

            // PuertoLibre returns a port that was just freed, so nothing listens there and the
            // login must fail with an error naming that port.
            string puerto = Servidor.PuertoLibre();
            incin.Set_Appserver("127.0.0.1", puerto);
            Assert.Equal(1, incin.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            Assert.Contains(puerto, error);
        }

        [Fact]
        public void EjecutarSQL_crea_inserta_y_lee_o_devuelve_el_error()
        {
            KBiIncin incin = Conectar();
            Sql(incin, "CREATE TABLE SQL1 (A, B); INSERT INTO SQL1 VALUES (1, 'uno'), (2, NULL)");
            // SQLite integers come back as long (1L), and a NULL column comes back as null.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, null } }, Sql(incin, "SELECT * FROM SQL1"));
            // "SELEC" is a deliberate syntax error. It gives status 1 with SQLite's message, not
            // an exception.
            Assert.Equal(1, incin.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);

            UnaVez(incin, () => incin.EjecutarSQL(new object[] { "INSERT INTO LENTA VALUES (1)" }, out datos, out error));
        }

        [Fact]
        public void AsignaEmpresa_llega_al_sql_de_la_sesion()
        {
            IKBiIncin incin = Conectar();
            incin.AsignaEmpresa(new object[] { "EMPRESA01" });
            // SELECT @EMPRESA returns the value bound from the session's company.
            Assert.Equal("EMPRESA01", ((object[])Sql(incin, "SELECT @EMPRESA")[0])[0]);
        }

        [Fact]
        public void AS_GetRecords_envia_los_params_y_devuelve_las_filas()
        {
            IAppServer appServer = Conectar();
            object parametros = DBNull.Value;
            // DBNull.Value goes out as one empty string bound to @P0, and the ref argument comes
            // back as "".
            Assert.Equal(new object[] { new object[] { "" } }, appServer.AS_GetRecords("", -1, out registros, 0, "SELECT @P0", ref parametros, ref ownerData));
            Assert.Equal("", parametros);
            parametros = 7;
            // A single scalar binds as @P0. An array binds its elements as @P0, @P1 and so on, and
            // registros counts the 2 rows returned.
            Assert.Equal(new object[] { new object[] { 7L } }, appServer.AS_GetRecords("", -1, out registros, 0, "SELECT @P0", ref parametros, ref ownerData));
            parametros = new object[] { 7, "siete" };
            object filas = appServer.AS_GetRecords("", -1, out registros, 0, "SELECT @P0, @P1 UNION ALL SELECT 8, 'ocho'", ref parametros, ref ownerData);
            Assert.Equal(new object[] { new object[] { 7L, "siete" }, new object[] { 8L, "ocho" } }, filas);
            Assert.Equal(2, registros);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_ApplyUpdates_inserta_y_cuenta_las_filas_rechazadas()
        {
            KBiIncin incin = Conectar();
            Sql(incin, "CREATE TABLE APLICAR (ID INTEGER PRIMARY KEY, NOMBRE)");
            int errores;
            object filas = new object[] { new object[] { 1, "uno" }, new object[] { 2, "dos" } };
            // When every row is accepted, the server's null result arrives as DBNull.Value.
            Assert.Equal(DBNull.Value, incin.AS_ApplyUpdates("APLICAR", filas, -1, out errores, ref ownerData));
            Assert.Equal(0, errores);
            object parametros = DBNull.Value;
            // A null CommandText is expected to read the whole table, as an empty one does.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, incin.AS_GetRecords("APLICAR", -1, out registros, 0, null, ref parametros, ref ownerData));
            filas = new object[] { new object[] { 2, "otro" }, new object[] { 3, "tres" } };
            // Row 2 breaks the primary key and comes back unchanged (as int, not long), with an
            // error count of 1. Row 3 is inserted.
            Assert.Equal(new object[] { new object[] { 2, "otro" } }, incin.AS_ApplyUpdates("APLICAR", filas, -1, out errores, ref ownerData));
            Assert.Equal(1, errores);

            UnaVez(incin, () => incin.AS_ApplyUpdates("LENTA", new object[] { new object[] { 1 } }, -1, out errores, ref ownerData));
        }

        [Fact]
        public void AS_GetProviderNames_y_AS_GetParams()
        {
            KBiIncin incin = Conectar();
            Sql(incin, "CREATE TABLE NOMBRES (CODIGO, NOMBRE)");
            Assert.Contains("NOMBRES", (object[])incin.AS_GetProviderNames());
            // Column names are expected in table order.
            Assert.Equal(new object[] { "CODIGO", "NOMBRE" }, incin.AS_GetParams("NOMBRES", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_AS_DataRequest_y_AS_Execute()
        {
            KBiIncin incin = Conectar();
            Sql(incin, "CREATE TABLE FILAS (CODIGO, NOMBRE); INSERT INTO FILAS VALUES (1, 'uno'), (2, 'dos')");
            // The key 2 is matched against the first column, CODIGO.
            Assert.Equal(new object[] { 2L, "dos" }, incin.AS_RowRequest("FILAS", 2, 0, ref ownerData));
            Assert.Equal(new object[] { "" }, incin.AS_DataRequest("FILAS", DBNull.Value));
            Assert.Equal(new object[] { 1, "a" }, incin.AS_DataRequest("FILAS", new object[] { 1, "a" }));
            object parametros = new object[] { "nuevo" };
            incin.AS_Execute("FILAS", "UPDATE FILAS SET NOMBRE = @P0", ref parametros, ref ownerData);
            // After the call, the ref params hold the number of changed rows: the UPDATE touched
            // both rows.
            Assert.Equal(2, parametros);
            Assert.Equal(new object[] { new object[] { "nuevo" }, new object[] { "nuevo" } }, Sql(incin, "SELECT NOMBRE FROM FILAS"));
        }

        [Fact]
        public void Generic_envia_DBNull_como_vacio()
        {
            IKBiIncin incin = Conectar();
            // A DBNull argument travels as {""}, and nested arrays make the round trip intact.
            Assert.Equal(0, incin.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
            incin.Generic(new object[] { 1, new object[] { "a" } }, out datos);
            Assert.Equal(new object[] { 1, new object[] { "a" } }, datos);
        }

        [Fact]
        public void Fecha_salidas_paths_y_RMT()
        {
            IKBiIncin incin = Conectar();
            // The server runs on this machine, so its time must be within a minute of the local
            // clock.
            Assert.InRange(incin.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            incin.ActualizarSalidas("NOMINA");
            Assert.Contains(new object[] { "NOMINA" }, Sql(incin, "SELECT PROGRAMA FROM SALIDAS"));
            incin.BuscarPathProgramaArreglo(new object[] { "NOMINA", "KBI" }, "/p", "U", "ana", out datos);
            // Each program name gets ".exe " and the params appended.
            Assert.Equal(new object[] { "NOMINA.exe /p", "KBI.exe /p" }, datos);
            Assert.Equal(0, incin.GenerarRMT(new object[] { "RMT01", "RMT02" }));
            Assert.Contains(new object[] { "RMT02" }, Sql(incin, "SELECT DATO FROM RMT"));
        }

        [Fact]
        public void Un_error_del_servidor_llega_como_COMException()
        {
            IAppServer incin = Conectar();
            COMException ex = Assert.Throws<COMException>(() => incin.AS_GetParams("NO_EXISTE", ref ownerData));
            // A server-side SQLite error surfaces as a COMException that carries the server's
            // message.
            Assert.Contains("no such table: NO_EXISTE", ex.Message);
        }

        [Fact]
        public void Tras_perder_la_sesion_entra_de_nuevo_y_repite_la_llamada()
        {
            KBiIncin incin = Conectar(), otro = Conectar(), rechazado = Conectar("");
            // The restart ends every session. incin and otro are expected to log in again and
            // repeat the call. rechazado's new login fails, and its message becomes the exception.
            servidor.Reiniciar();
            Sql(incin, "CREATE TABLE DE_NUEVO (A)");
            object parametros = 5;
            Assert.Equal(new object[] { new object[] { 5L } }, otro.AS_GetRecords("", -1, out registros, 0, "SELECT @P0", ref parametros, ref ownerData));
            Assert.Equal("Falta la clave", Assert.Throws<COMException>(() => rechazado.AS_GetProviderNames()).Message);
        }

        [Fact]
        public void Dispose_aborta_el_canal_caido()
        {
            KBiIncin incin = Conectar();
            servidor.Reiniciar();
            // Both calls fail on the broken channel, and Dispose must still return without
            // throwing.
            for (int i = 0; i < 2; i++)
                Assert.Throws<COMException>(() => incin.Generic(DBNull.Value, out datos));
            incin.Dispose();
        }
    }
}
