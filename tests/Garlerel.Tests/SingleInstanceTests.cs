/*
 * Checks that SingleInstance makes the first caller for a name the running instance. A later
 * caller with the same name gets false and has its arguments passed to the running instance's
 * SignalExternalCommandLineArgs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Shell;
using Xunit;

namespace Garlerel.Tests
{
    public class SingleInstanceTests
    {
        private class RunningApp : ISingleInstanceApp
        {
            public readonly ManualResetEventSlim Signalled = new ManualResetEventSlim();
            public IList<string> Args;

            public bool SignalExternalCommandLineArgs(IList<string> args)
            {
                Args = args;
                Signalled.Set();
                return true;
            }
        }

        [Fact]
        public void LaterLaunchHandsItsArgumentsToTheRunningInstance()
        {
            // A fresh Guid keeps the name from clashing with another run or test.
            string name = "GarlerelTest" + Guid.NewGuid().ToString("N");
            RunningApp running = new RunningApp();
            RunningApp later = new RunningApp();

            Assert.True(SingleInstance.InitializeAsFirstInstance(name, running, new string[0]));
            Assert.False(SingleInstance.InitializeAsFirstInstance(name, later, new[] { "/drop", @"C:\Pics\a b.jpg" }));

            // The arguments may arrive on another thread, so the test waits for the signal, up to
            // 10 seconds.
            Assert.True(running.Signalled.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "/drop", @"C:\Pics\a b.jpg" }, running.Args);
            // The later instance's own handler must never be called.
            Assert.False(later.Signalled.IsSet);
        }
    }
}
