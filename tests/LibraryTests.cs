/*
 * Tests of the shared libraries, none of which needs the test bus. They cover the static log's
 * prefix, outputs and history; the settings manager choosing user files over defaults; progress
 * reporting; unit conversion; a monitor that survives a failing poll; and a driver refusing calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Jaldalix.OxLogger;
using Jaldalix.OxSettingsManager;
using Jaldalix.StepMotors.Motors;
using Jaldalix.WireBender.Models;
using Xunit;
using ZenneLix;
using ZenneLix.Exceptions;

// The log is static and the controllers share one serial line, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WireBender.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void LogWriteMarksThePrefixReachesEventAndFileAndKeepsFifteenMessages()
        {
            var file = Path.GetTempFileName();
            string received = null;
            // The handler captures the formatted message so it can be compared with the last line
            // of the file.
            Log.MessageAddedHandler handler = (message, type) => received = message;
            Log.MessageAdded += handler;
            Log.FilePath = file;
            Log.LogToFileEnabled = true;
            // Without the date mark, the message starts directly with the type and source marks.
            Log.DateMarked = false;
            try
            {
                Log.Write("готово", "Jaldalix.Motors.Foo", Log.MessageType.Success);
                // Success is marked [S], and the dotted source is cut to its last part, Foo.
                Assert.StartsWith("[S][Foo]", received);
                Assert.EndsWith(" готово", received);
                Assert.Equal(received, File.ReadAllLines(file).Last());

                Log.LogToFileEnabled = false;
                // A million concurrent writes with the file off, then 20 in order. Only the last
                // 15, m5 to m19, may remain, and each is compared from its last space so the marks
                // are ignored.
                Parallel.For(0, 1000000, i => Log.Write("p" + i));
                for (var i = 0; i < 20; i++) Log.Write("m" + i);
                Assert.Equal(Enumerable.Range(5, 15).Select(i => " m" + i), Log.LastMessages.Select(m => m.Substring(m.LastIndexOf(' '))));

                Log.LogToEventEnabled = Log.LogToFileEnabled = false;
                // With both outputs off, the message is dropped, so the history still ends at m19.
                Log.Write("dropped");
                Assert.EndsWith("m19", Log.LastMessages.Last());
            }
            finally
            {
                // The log is static and shared, so its switches go back to the values the other
                // tests expect.
                Log.MessageAdded -= handler;
                Log.LogToEventEnabled = true;
                Log.LogToFileEnabled = false;
                Log.DateMarked = true;
                File.Delete(file);
            }
        }

        [Fact]
        public void SettingsManagerPrefersTheUserFileUntilAllAreDeleted()
        {
            // Unique folder names keep runs apart. The manager is built first because the writer
            // below needs the base folder to exist.
            var baseName = "defaults-" + Guid.NewGuid();
            var userName = "user-" + Guid.NewGuid();
            var manager = new SettingsManager<DeviceSettings>(baseName, userName);
            using (var writer = new StreamWriter(Path.Combine(baseName, "a.xml")))
                new XmlSerializer(typeof(DeviceSettings)).Serialize(writer, new DeviceSettings { Address = 1 });
            try
            {
                // Ids are the file names in the base folder without .xml.
                Assert.Equal(new[] { "a" }, manager.AvailableIds);
                var settings = manager.GetSettings("a");
                Assert.Equal(1, settings.Address);

                settings.Address = 5;
                // The user copy now wins over the default for id a, until DeleteAllUserSettings
                // removes it.
                manager.SaveUserSettings(settings, "a");
                Assert.Equal(5, manager.GetSettings("a").Address);

                manager.DeleteAllUserSettings();
                Assert.Equal(1, manager.GetSettings("a").Address);
                Assert.Throws<ApplicationException>(() => manager.GetSettings("z"));
            }
            finally
            {
                Directory.Delete(baseName, true);
                // User settings live in a folder named by the second constructor argument, under
                // the local application data folder.
                Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), userName), true);
            }
        }

        [Fact]
        public void ProgressReportReachesItsHandler()
        {
            var reported = new ManualResetEventSlim();
            var value = 0;
            Jaldalix.SelbeNia.IProgress<int> progress = new Jaldalix.SelbeNia.Progress<int>(i => { value = i; reported.Set(); });

            progress.Report(37);

            // Waited for rather than read at once, so the check holds whether the handler runs on
            // the reporting thread or later on another.
            Assert.True(reported.Wait(5000));
            Assert.Equal(37, value);
        }

        [Fact]
        public void UnitConverterConvertsAndRefusesImpossibleMoves()
        {
            // 90 degrees of a 200-step turn is 50 steps. One step, 1.8 degrees, comes back as 2.
            // 60 RPM at 200 steps per turn is 200 Hz, and back again. RoundDown truncates 1.239 to
            // 1.23.
            Assert.Equal(50u, StepMotorUnitConverter.ConvertDegreesToSteps(90, 200));
            Assert.Equal(2, StepMotorUnitConverter.ConvertStepsToDegrees(1, 200));
            Assert.Equal(200, StepMotorUnitConverter.ConvertRPMToFrequency(60, 200));
            Assert.Equal(60, StepMotorUnitConverter.ConvertFrequencyToRPM(200, 200));
            Assert.Equal(1.23, StepMotorUnitConverter.RoundDown(1.239, 2));

            Assert.Equal(625, StepMotorUnitConverter.CalculateFrequency(0.2, 0.2, -1000, 2, 1000, 1000));
            // Inputs that cannot be met are refused with ApplicationException, whose message names
            // the broken condition.
            Assert.Equal("d < 0", Assert.Throws<ApplicationException>(
                () => StepMotorUnitConverter.CalculateFrequency(0.2, 0.2, 10000, 1, 1000, 1000)).Message);
            Assert.Equal("t2 < 0.1", Assert.Throws<ApplicationException>(
                () => StepMotorUnitConverter.CalculateFrequency(0.2, 0.2, 1000, 1.62, 1000, 1000)).Message);
        }

        [Fact]
        public void MonitorKeepsPollingAfterAPollThrows()
        {
            var polls = 0;
            var turnedOn = new ManualResetEventSlim();
            var monitor = new Jaldalix.StepMotors.Monitors.Monitor(
                () => Interlocked.Increment(ref polls) == 1 ? throw new IOException() : true, 50);
            monitor.TurnedOn += (sender, args) => turnedOn.Set();

            monitor.Start();
            try
            {
                Assert.True(turnedOn.Wait(5000));
            }
            finally
            {
                // Stopped in finally so that polling does not outlive the test.
                monitor.Stop();
            }
        }

        [Fact]
        public void ModbusDriverRefusesCallsBeforeConnectAndAPortThatDoesNotExist()
        {
            var driver = new ModbusDriver("/dev/ttyNoSuchPort");

            // Calls made before Connect fail with ConnectionException. Opening a port that does
            // not exist fails the same way and leaves IsConnected false.
            Assert.Throws<ConnectionException>(() => driver.HoldingRegister.ReadUInt16(1, 0));
            Assert.Throws<ConnectionException>(() => driver.Connect());
            Assert.False(driver.IsConnected);
        }
    }
}
