/*
 * Keeps one instance running for each user. The first launch takes a named mutex and listens on a
 * named pipe; a later launch sends its command-line arguments down that pipe and ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Microsoft.Shell
{
    public static class SingleInstance
    {
        // Held for as long as the first instance runs.
        private static Mutex _mutex;

        /// <summary>
        /// True for the first instance, which from then on hands each later launch's arguments to
        /// app, on a background thread. False for a later launch, whose arguments have been sent.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName, ISingleInstanceApp app, IList<string> args)
        {
            string name = uniqueName + Environment.UserName;
            bool firstInstance;
            Mutex mutex = new Mutex(true, name, out firstInstance);

            if (!firstInstance)
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    client.Connect(5000);
                    using (StreamWriter writer = new StreamWriter(client))
                        writer.Write(string.Join("\n", args));
                }
                return false;
            }

            _mutex = mutex;
            new Thread(() => Listen(name, app)) { IsBackground = true }.Start();
            return true;
        }

        private static void Listen(string name, ISingleInstanceApp app)
        {
            while (true)
            {
                using (NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.In))
                {
                    server.WaitForConnection();
                    using (StreamReader reader = new StreamReader(server))
                        app.SignalExternalCommandLineArgs(reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
        }
    }
}
