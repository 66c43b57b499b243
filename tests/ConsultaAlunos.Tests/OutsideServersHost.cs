using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ConsultaAlunos.Tests
{
    /// <summary>
    /// Starts the outside servers' stand-in (stubs/OutsideServers, built with the tests) under mono, once, on the port of
    /// Web.config's Ligacoes.Alunos address and with its reCAPTCHA secret, so the program reaches it through its own settings.
    /// It is killed when the test run ends (and ends by itself when the test process is gone). When something already serves
    /// that port (the stand-in scripts/start.sh started), that one is used.
    /// </summary>
    internal static class OutsideServersHost
    {
        private static Process process;

        public static void Start()
        {
            var port = new Uri(ConfigurationManager.AppSettings["Ligacoes.Alunos"]).Port;
            if (process != null || Answers(port)) return;
            // The built exe beside the tests (the assembly reference copies it there); not Assembly.Location, a shadow copy.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, typeof(OutsideServers.Program).Assembly.GetName().Name + ".exe");
            var secret = ConfigurationManager.AppSettings["ReCaptcha.SecretKey"];
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{secret}\" {Process.GetCurrentProcess().Id}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Stop();
            for (int i = 0; i < 100 && !Answers(port); i++)
            {
                if (process.HasExited) throw new InvalidOperationException("outside servers' stand-in did not start: " + process.StandardError.ReadToEnd());
                Thread.Sleep(100);
            }
        }

        private static void Stop()
        {
            try { if (process != null && !process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
        }

        private static bool Answers(int port)
        {
            try
            {
                using (var client = new TcpClient()) { client.Connect("127.0.0.1", port); return true; }
            }
            catch (SocketException) { return false; }
        }
    }
}
