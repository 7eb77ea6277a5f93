using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace KNmPadisBD.Tests
{
    /// <summary>
    /// Each job of KNmPadis as the desktop application uses it, against one stand-in server.
    /// </summary>
    public class KNmPadisTests : IClassFixture<Servidor>, IDisposable
    {
        private readonly Servidor servidor;
        private readonly KNmPadis padis;
        /// <summary>
        /// Passed as OwnerData on every MIDAS call; the tests never read it back.
        /// </summary>
        private object owner = "";

        public KNmPadisTests(Servidor servidor)
        {
            this.servidor = servidor;
            padis = servidor.Conectar();
        }

        public void Dispose()
        {
            padis.Dispose();
        }

        /// <summary>
        /// Runs SQL through EjecutarSQL and fails the test unless it returns 0 with an empty error,
        /// then hands back the rows as an array of row arrays.
        /// </summary>
        private object[] Consultar(string sql)
        {
            Assert.Equal(0, padis.EjecutarSQL(new object[] { sql }, out object filas, out string error));
            Assert.Equal("", error);
            return (object[])filas;
        }

        [Fact]
        public void ConectaYHaceLogin()
        {
            // Uses a fresh KNmPadis rather than the fixture's one, which has already logged in.
            KNmPadis nuevo = new KNmPadis();
            nuevo.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, nuevo.ProgramLogin(new object[] { "luis" }, out object datos, out string error));
            Assert.Equal(new object[] { "luis" }, datos);
            Assert.Equal("", error);

            // An empty user name is refused with code 1 and the server's message.
            Assert.Equal(1, nuevo.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Equal("Falta el usuario", error);
            nuevo.Dispose();
        }

        [Fact]
        public void GenericDevuelveElArreglo()
        {
            Assert.Equal(2, padis.Generic(new object[] { 7, "a" }, out object datos));
            Assert.Equal(new object[] { 7, "a" }, datos);
            // DBNull as input is expected to reach the server as a one-element array holding an
            // empty string, so the server's length answer is 1.
            Assert.Equal(1, padis.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidorDaElRelojDelServidor()
        {
            // The server and the test share this machine's clock, so a one-minute margin on either
            // side covers the call's delay.
            Assert.InRange(padis.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasLlegaAlServidor()
        {
            padis.ActualizarSalidas("NM104");
            // The server prints this line on its standard output, which is read on another thread,
            // so this polls up to 50 times at 100 ms, about five seconds. ana is the user that
            // Conectar logged in, and a failure shows everything printed so far.
            for (int i = 0; !servidor.Salida.ToString().Contains("ActualizarSalidas NM104 ana"); i++)
            {
                Assert.True(i < 50, servidor.Salida.ToString());
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void BuscarPathProgramaArregloDaUnaRutaPorPrograma()
        {
            // Each program name becomes name.exe followed by the parameters, the user type and the
            // user code, in that order.
            padis.BuscarPathProgramaArreglo(new object[] { "NM1", "NM2" }, "p", "A", "ana", out object rutas);
            Assert.Equal(new object[] { "NM1.exe p A ana", "NM2.exe p A ana" }, rutas);
        }

        [Fact]
        public void GenerarRMTDaLaCuentaDelServidor()
        {
            Assert.Equal(3, padis.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQLPorEmpresa()
        {
            padis.AsignaEmpresa(new object[] { "E1" });
            Consultar("create table cargos(a, b)");
            Assert.Equal(0, padis.EjecutarSQL(new object[] { "insert into cargos values (?, ?)", 1, "x" }, out _, out _));
            // SQLite gives integers back as 64-bit values, hence 1L rather than 1.
            Assert.Equal(new object[] { new object[] { 1L, "x" } }, Consultar("select * from cargos"));

            padis.AsignaEmpresa(new object[] { "E2" });
            // E2 has its own database with no cargos table, so the call fails with code 1, no rows
            // and SQLite's message.
            Assert.Equal(1, padis.EjecutarSQL(new object[] { "select * from cargos" }, out object filas, out string error));
            Assert.Empty((object[])filas);
            Assert.Contains("no such table: cargos", error);
        }

        [Fact]
        public void LecturasMidas()
        {
            Consultar("create table lecturas(a, b)");
            Consultar("insert into lecturas values (1, 'x'), (2, 'y')");
            Assert.Contains("lecturas", (string)padis.AS_GetProviderNames());
            Assert.Equal(new object[] { "a", "b" }, padis.AS_GetParams("lecturas", ref owner));

            object parametros = 1;
            // Count -1 sets no row limit. With rows a=1 and a=2 and parameter 1, only the second
            // row matches, giving b = y.
            object filas = padis.AS_GetRecords("lecturas", -1, out int recs, 0, "select b from lecturas where a > ?", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { "y" } }, filas);
            Assert.Equal(1, recs);
            // The ref parameters are expected to come back as an empty string.
            Assert.Equal("", parametros);

            Assert.Equal(new object[] { 5 }, padis.AS_RowRequest("lecturas", new object[] { 5 }, 0, ref owner));
            Assert.Equal(new object[] { "" }, padis.AS_DataRequest("lecturas", DBNull.Value));
        }

        [Fact]
        public void ApplyUpdatesGuardaLasFilas()
        {
            Consultar("create table cambios(a, b)");
            object delta = new object[] { new object[] { 1, "x" }, new object[] { 2, "y" } };
            // When no row fails, the server answers null, which the client is expected to return
            // as DBNull.
            Assert.Equal(DBNull.Value, padis.AS_ApplyUpdates("cambios", delta, 0, out int errores, ref owner));
            Assert.Equal(0, errores);

            object parametros = DBNull.Value;
            // A null command text is expected to yield the whole table, which the server reads
            // with select * from the provider when the text arrives empty.
            object filas = padis.AS_GetRecords("cambios", -1, out int recs, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 1L, "x" }, new object[] { 2L, "y" } }, filas);
        }

        [Fact]
        public void ExecuteCambiaLosDatos()
        {
            Consultar("create table ordenes(a)");
            object parametros = new object[] { 5 };
            padis.AS_Execute("ordenes", "insert into ordenes values (?)", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 5L } }, Consultar("select a from ordenes"));
        }

        [Fact]
        public void LlamadaSinLoginDaElFallo()
        {
            KNmPadis nuevo = new KNmPadis();
            nuevo.Set_Appserver("localhost", servidor.Puerto);
            // No ProgramLogin was made on this connection, so the server refuses the call; its
            // message, which names ProgramLogin, is expected to surface in a COMException.
            COMException ex = Assert.Throws<COMException>(() => nuevo.GenerarRMT(new object[] { 1 }));
            Assert.Contains("ProgramLogin", ex.Message);
            nuevo.Dispose();
        }
    }
}
