using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace KNmPadisBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server under mono on a free port of this machine and ends
    /// that process by its id.
    /// </summary>
    public sealed class Servidor : IDisposable
    {
        public readonly string Puerto;
        public readonly StringBuilder Salida = new StringBuilder();
        private Process proceso;

        public Servidor()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // server can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        public void Iniciar()
        {
            string bin = AppContext.BaseDirectory;
            // Goes up four levels from tests/bin/<configuration>/<framework>/ and into the stub's
            // net48 output for the same configuration.
            string exe = Path.Combine(bin, "../../../../stubs/KNmPadisWCF/bin", new DirectoryInfo(bin).Parent.Name, "net48/KNmPadisWCF.exe");
            // The server writes its first line once the host is open.
            int inicio = Salida.Length;
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto) { RedirectStandardOutput = true });
            // Lines arrive on another thread, hence the lock.
            proceso.OutputDataReceived += (s, e) => { lock (Salida) Salida.AppendLine(e.Data); };
            proceso.BeginOutputReadLine();
            // Waits up to 300 times 100 ms, about 30 seconds.
            for (int i = 0; Salida.Length == inicio; i++)
            {
                Assert.True(i < 300, "the stand-in server did not start");
                Thread.Sleep(100);
            }
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Dispose()
        {
            Process.GetProcessById(proceso.Id).Kill();
            // Returns only after the process has ended, so a following Iniciar starts on the same
            // port after that.
            proceso.WaitForExit();
        }

        public KNmPadis Conectar()
        {
            KNmPadis padis = new KNmPadis();
            padis.Set_Appserver("localhost", Puerto);
            // Logs in as ana, the user the tests expect to see in the server's output.
            Assert.Equal(0, padis.ProgramLogin(new object[] { "ana" }, out _, out _));
            return padis;
        }
    }
}
