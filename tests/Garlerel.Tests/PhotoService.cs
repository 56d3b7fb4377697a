using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows;

namespace Garlerel.Tests
{
    /// <summary>
    /// The stand-in service of stubs/PhotoService, started from its build output once for all the
    /// tests of the calls, and stopped after them.
    /// </summary>
    public sealed class PhotoService : IDisposable
    {
        private readonly Process _service;

        public PhotoService()
        {
            string output = AppContext.BaseDirectory.Replace(Path.Combine("tests", "Garlerel.Tests"), Path.Combine("stubs", "PhotoService"));
            _service = Process.Start(new ProcessStartInfo("dotnet", "\"" + output + "PhotoService.dll\"") { RedirectStandardOutput = true });
            _service.BeginOutputReadLine();

            // Ready once it takes connections at rootURL.
            Uri root = new Uri(Application.Current.FindResource("rootURL").ToString());
            for (int tries = 1; ; tries++)
            {
                try
                {
                    using (new TcpClient(root.Host, root.Port))
                        return;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            _service.Kill();
            _service.WaitForExit();
        }
    }
}
