/*
 * Runs KBiIncinServer under mono as a child process on one port chosen for the fixture's lifetime,
 * so a restart keeps the same address. Startup blocks until the server prints its listening line.
 * Reiniciar kills the process and starts a new one with an empty in-memory database.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KBiIncinBD.Tests
{
    // Starts the stand-in server with mono on a free loopback port and ends it when the tests are done.
    public class Servidor : IDisposable
    {
        public readonly string Puerto;
        Process proceso;

        public Servidor()
        {
            Puerto = PuertoLibre();
            Iniciar();
        }

        public static string PuertoLibre()
        {
            // Port 0 lets the system pick a free loopback port. The listener stops at once so the
            // server can bind that port.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            string puerto = ((IPEndPoint)escucha.LocalEndpoint).Port.ToString();
            escucha.Stop();
            return puerto;
        }

        void Iniciar()
        {
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KBiIncinServer/bin/Debug/net48/KBiIncinServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", exe + " " + Puerto) { RedirectStandardInput = true, RedirectStandardOutput = true });
            proceso.StandardOutput.ReadLine();
        }

        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
