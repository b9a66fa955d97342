/*
 * Test helpers for the shared serial line: finding its port and polling until a condition holds.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using OsmControl;
using Xunit;

namespace WireBender.Tests
{
    /// <summary>
    /// The serial line that stubs/osm-bus lays: controllers at addresses 1 and 2.
    /// </summary>
    internal static class Bus
    {
        public static string Port
        {
            // Rescans on every read, and Single throws unless exactly one port is found.
            get { return new SerialPortControl().FindCom().Single(); }
        }

        public static void WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is tested first, so a condition that is already true returns at
                // once.
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
