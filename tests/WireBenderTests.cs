/*
 * Integration tests of the repository, parser, program controller and two view models against the
 * test bus, using the program's own settings folders. xUnit builds a new instance for each test,
 * so the constructor and Dispose wipe user settings and close the repository around every test.
 * Motors a and b are the configured devices that answer on the bus.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Jaldalix.OxSettingsManager;
using Jaldalix.WireBender.Exceptions;
using Jaldalix.WireBender.Models;
using Jaldalix.WireBender.ViewModels;
using OsmStepMotorController;
using Xunit;

namespace WireBender.Tests
{
    /// <summary>
    /// The program's models and view models joined as its IoC module joins them, on the bus.
    /// </summary>
    public class WireBenderTests : IDisposable
    {
        private readonly SettingsManager<DeviceSettings> _settings =
            new SettingsManager<DeviceSettings>("DevicesConfiguration", "WireBenderDevicesConfiguration");
        private readonly ModbusCommands _commands = new ModbusCommands("COM1");
        private readonly StepMotorRepository _repository;

        public WireBenderTests()
        {
            // Starts from the shipped defaults, since a test may have saved user copies, as the
            // first test does for b.
            _settings.DeleteAllUserSettings();
            _repository = new StepMotorRepository(_commands, _settings);
        }

        public void Dispose()
        {
            _repository.Disconnect();
            _settings.DeleteAllUserSettings();
        }

        private void Connect()
        {
            // The port must be open before FindConnectedMotors can look for the configured motors
            // on it.
            _repository.Connect(Bus.Port);
            _repository.FindConnectedMotors();
        }

        [Fact]
        public void ConnectBuildsTheConfiguredMotorsThatAnswer()
        {
            Connect();
            Assert.Equal(new[] { "a", "b" }, _repository.ConnectedMotors.Select(m => m.ID).OrderBy(id => id));
            Assert.Equal(2, _repository.GetStepMotor("b").Address);
            // A motor that is not connected is refused with ConnectionException carrying its id.
            Assert.Equal("c", Assert.Throws<ConnectionException>(() => _repository.GetStepMotor("c")).DeviceId);

            var missing = _settings.GetSettings("b");
            missing.Address = 9;
            // Moving b to address 9 in the user settings, where nothing answers, makes the rescan
            // drop it.
            _settings.SaveUserSettings(missing, "b");
            _repository.FindConnectedMotors();
            Assert.Equal("a", _repository.ConnectedMotors.Single().ID);

            _repository.Disconnect();
            // Disconnect both empties the motor list and closes the shared ModbusCommands.
            Assert.Empty(_repository.ConnectedMotors);
            Assert.False(_commands.IsConnected);
        }

        [Fact]
        public void ProgramRunsForTwoCyclesWithProgressAndCycles()
        {
            Connect();
            var parser = new ProgramParser(new CommandFactory(_repository), new Preprocessor());
            // The shipped sample program must parse into three commands.
            Assert.Equal(3, parser.ParseCode(File.ReadAllText("Intro.wb")).Count);
            var commands = parser.ParseCode(
                string.Join(Environment.NewLine,
                            "// every kind of command",
                            "#1=200",
                            "a:#1 tm:0,2",
                            "b:-400 sd:2000 ac:1000 dc:1000",
                            "a:in1 ac:1000 sd:1000",
                            "b:-in2 ac:1000 sd:1000 <5000",
                            "a:100 b:-100 tm:0,3",
                            "a:-50 b:50 tm:0,5 ac:1000 dc:1000",
                            "ps:1"));
            // The comment and the define yield no command, and a line naming both motors is a
            // single command, so seven remain.
            Assert.Equal(7, commands.Count);

            var controller = new ProgramController { NumberOfCycles = 2 };
            var complete = new ManualResetEventSlim();
            var cycles = new ConcurrentQueue<int>();
            var reports = new ConcurrentQueue<int>();
            controller.ProgramIsComplete += (sender, args) => complete.Set();
            controller.CurrentCycleChanged += (sender, args) => cycles.Enqueue(controller.CurrentCycle);

            var position = _repository.GetStepMotor("a").GetPosition();
            controller.StartProgram(commands, new Jaldalix.SelbeNia.Progress<int>(reports.Enqueue));

            Assert.True(complete.Wait(60000));
            Assert.False(controller.ProgramIsRun);
            Assert.Contains(2, cycles);
            // Progress may still arrive after completion, so the test waits until both 100 and 0
            // are among the reports.
            Bus.WaitUntil(() => reports.Contains(100) && reports.Contains(0));
            // Each cycle a's controller position falls by 200, 100 (to its sensor) and 100, then rises by 50.
            Assert.Equal(position + 2 * 350, _repository.GetStepMotor("a").GetPosition());
        }

        [Fact]
        public void StopEndsARunAndPauseHoldsTheNextCycleUntilUnPause()
        {
            Connect();
            var parser = new ProgramParser(new CommandFactory(_repository), new Preprocessor());
            var controller = new ProgramController { NumberOfCycles = 5 };
            var complete = new ManualResetEventSlim();
            var cycles = 0;
            controller.ProgramIsComplete += (sender, args) => complete.Set();
            controller.CurrentCycleChanged += (sender, args) => Interlocked.Increment(ref cycles);

            controller.StartProgram(parser.ParseCode("ps:1"), new Jaldalix.SelbeNia.Progress<int>(i => { }));
            // Each cycle is a one-second pause. Stopping during cycle 2 and then waiting 1.5 s
            // shows that no third cycle starts, and completion is already raised when StopProgram
            // returns.
            Bus.WaitUntil(() => cycles == 2);
            controller.StopProgram();
            Assert.True(complete.IsSet);
            Thread.Sleep(1500);
            Assert.Equal(2, cycles);

            complete.Reset();
            cycles = 0;
            controller.NumberOfCycles = 2;
            controller.StartProgram(parser.ParseCode("ps:1"), new Jaldalix.SelbeNia.Progress<int>(i => { }));
            Bus.WaitUntil(() => cycles == 2);
            // Paused in cycle 2, the last of two, the run neither completes nor advances within
            // 2.5 s, although a cycle lasts only 1 s.
            controller.PauseProgram();
            Assert.False(complete.Wait(2500));
            Assert.True(controller.ProgramIsRun);
            Assert.Equal(2, controller.CurrentCycle);

            // UnPause lets the held run finish.
            controller.UnPauseProgram();
            Assert.True(complete.Wait(5000));

            complete.Reset();
            var move = parser.ParseCode("a:200 tm:1");
            // With the port closed the move fails, and the run must still end and raise completion
            // instead of hanging.
            _commands.Disconnect();
            controller.StartProgram(move, new Jaldalix.SelbeNia.Progress<int>(i => { }));
            Assert.True(complete.Wait(5000));
            Assert.False(controller.ProgramIsRun);
        }

        [Fact]
        public void ManualControlJogsTheMotorAndReturnsHome()
        {
            Connect();
            var motor = _repository.GetStepMotor("a");
            var registers = _commands.ModbusDriver.HoldingRegister;
            var control = new MotorRealTimeControlViewModel(motor);

            control.SetSpeed(2000);
            // 0x4001 and 0x0003 are the speed and enable registers, read raw to see what the view
            // model wrote.
            Assert.Equal(2000, registers.ReadUInt16(1, 0x4001));
            control.CurrentIsEnabled = false;
            Assert.Equal(0, registers.ReadUInt16(1, 0x0003));
            control.CurrentIsEnabled = true;
            Assert.Equal(1, registers.ReadUInt16(1, 0x0003));

            control.SetHome();
            control.MoveForward();
            Thread.Sleep(300);
            control.Stop();
            Assert.True(control.StepCounter > 0);
            // StepCounter equals the controller's position, so SetHome must have made the
            // controller count from zero.
            Assert.Equal(motor.GetPosition(), control.StepCounter);

            control.MoveToHome();
            // StepCounter reads 0 as soon as MoveToHome returns, while the motor reaches 0 only
            // later, hence the wait.
            Assert.Equal(0, control.StepCounter);
            Bus.WaitUntil(() => motor.GetPosition() == 0);
        }

        [Fact]
        public void MotorSettingsAreSavedPerIdAndResetForAll()
        {
            // Needs no bus, because this view model only reads and saves settings files.
            var settings = new StepMotorSettingsViewModel(_settings);
            Assert.Equal(new[] { "a", "b" }, settings.Identifiers.OrderBy(id => id));

            settings.SelectedIdentifier = "b";
            settings.Frequency = 1500;
            settings.Save();
            settings.SelectedIdentifier = "a";
            // a keeps its default of 1000, so saving b did not touch it.
            Assert.Equal(1000, settings.Frequency);
            settings.SelectedIdentifier = "b";
            Assert.Equal(1500, settings.Frequency);

            // ResetForAll removes the saved 1500, which brings b back to the default.
            settings.ResetForAll();
            settings.SelectedIdentifier = "b";
            Assert.Equal(1000, settings.Frequency);
        }
    }
}
