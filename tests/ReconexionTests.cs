/*
 * Tests how KNmPadis behaves when the application server is restarted on the same port. After the
 * restart, AS_GetRecords returns its rows, while Generic, EjecutarSQL, AS_ApplyUpdates and
 * AS_Execute each throw a COMException. A second test checks what Dispose leaves behind, both on
 * an open channel and on one broken by the restart.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmPadisBD.Tests
{
    /// <summary>
    /// What KNmPadis does when the application server is restarted under the same port.
    /// </summary>
    public class ReconexionTests
    {
        /// <summary>
        /// OwnerData shared by reference by every provider call in these tests.
        /// </summary>
        private object owner = "";

        [Fact]
        public void ReconectaSoloDondeReintenta()
        {
            using Servidor servidor = new Servidor();
            // Each connection is used by only one kind of call after the restart, so every call
            // meets the restarted server first on its own channel.
            KNmPadis sql = servidor.Conectar(), lectura = servidor.Conectar(), updates = servidor.Conectar();
            KNmPadis generic = servidor.Conectar(), execute = servidor.Conectar();
            servidor.Reiniciar();

            object parametros = DBNull.Value;
            // The result is one row holding 4 as a long.
            Assert.Equal(new object[] { new object[] { 4L } }, lectura.AS_GetRecords("reconexion", -1, out _, 0, "select 4", ref parametros, ref owner));

            COMException ex = Assert.Throws<COMException>(() => generic.Generic(new object[] { 1 }, out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            // A write that might already have run on the server is not sent again.
            ex = Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "create table reconexion(a)" }, out _, out _));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);
            object delta = new object[] { new object[] { 4 } };
            Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("reconexion", delta, 0, out _, ref owner));
            parametros = new object[] { 5 };
            Assert.Throws<COMException>(() => execute.AS_Execute("reconexion", "insert into reconexion values (?)", ref parametros, ref owner));

            // With the server down, the failed login of the reconnect is reported.
            servidor.Dispose();
            // Reset because the AS_Execute call passed parametros by reference.
            parametros = DBNull.Value;
            // Record.Exception captures the failure, so the server is started again before the
            // assertion can end the test.
            Exception caida = Record.Exception(() => lectura.AS_GetRecords("reconexion", -1, out _, 0, "select 4", ref parametros, ref owner));
            servidor.Iniciar();
            Assert.IsType<COMException>(caida);
        }

        [Fact]
        public void DisposeCierraOAbortaElCanal()
        {
            using Servidor servidor = new Servidor();
            KNmPadis abierto = servidor.Conectar(), caido = servidor.Conectar(), roto = servidor.Conectar();
            abierto.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => abierto.GenerarRMT(new object[] { 1 })).Message);

            // The calls after the restart fail on the socket until the channel is faulted.
            servidor.Reiniciar();
            Assert.Throws<COMException>(() => roto.GenerarRMT(new object[] { 1 }));
            // Disposing the broken channel must not throw, or the test fails here.
            roto.Dispose();
            string texto = "";
            // Calls keep failing until the message names CommunicationObjectFaultedException. The
            // check below allows ten tries and shows the last message if they run out.
            for (int i = 0; !texto.Contains("CommunicationObjectFaultedException"); i++)
            {
                Assert.True(i < 10, texto);
                texto = Assert.Throws<COMException>(() => caido.GenerarRMT(new object[] { 1 })).Message;
            }
            caido.Dispose();
        }
    }
}
