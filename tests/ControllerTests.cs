/*
 * Integration tests of the Modbus layer and the controller classes against the controllers on the
 * test bus. They cover typed register access, device scanning, the choice of output controller,
 * and motion, output, current and inputs driven through one controller. Each test opens and closes
 * the port itself.
 */
using System.Linq;
using Jaldalix.StepMotors.Factories;
using Jaldalix.StepMotors.HardwareControllers;
using OsmStepMotorController;
using Xunit;
using ZenneLix;
using ZenneLix.Exceptions;

namespace WireBender.Tests
{
    public class ControllerTests
    {
        [Fact]
        public void RegistersOfEachTypeReadBackAndAMissingControllerDoesNotRespond()
        {
            var driver = new ModbusDriver(Bus.Port);
            driver.Connect();
            try
            {
                var holding = driver.HoldingRegister;
                // Each width is written and read back with the same type at one register. 200 and
                // 60000 fit only unsigned types, and -5 and -300 fit only signed ones.
                holding.WriteByte(1, 0x4008, 200);
                Assert.Equal(200, holding.ReadByte(1, 0x4008));
                holding.WriteSByte(1, 0x4008, -5);
                Assert.Equal(-5, holding.ReadSByte(1, 0x4008));
                holding.WriteUInt16(1, 0x4008, 60000);
                Assert.Equal(60000, holding.ReadUInt16(1, 0x4008));
                holding.WriteInt16(1, 0x4008, -300);
                Assert.Equal(-300, holding.ReadInt16(1, 0x4008));
                // 70000 needs more than 16 bits, so these calls exercise the two-register reads
                // and writes on controller 2.
                holding.WriteUInt32(2, 0x8000, 70000);
                Assert.Equal(70000u, holding.ReadUInt32(2, 0x8000));
                holding.WriteInt32(2, 0x8000, -70000);
                Assert.Equal(-70000, holding.ReadInt32(2, 0x8000));
                // On this bus, an input register read at the same address returns the holding
                // value just written.
                Assert.Equal(-70000, driver.InputRegister.ReadInt32(2, 0x8000));
                Assert.Equal(42, driver.InputRegister.ReadUInt16(1, 13));

                // With no retries, the read at address 9, where nothing answers, fails after one
                // timeout.
                driver.Retries = 0;
                Assert.Throws<DeviceIsNotRespondingException>(() => holding.ReadUInt16(9, 0));
            }
            finally
            {
                driver.Disconnect();
            }
        }

        [Fact]
        public void ScanFindsTheControllerAndTheOutputControllerIsChosenByDeviceId()
        {
            var builder = new OsmControllerBuilder();
            var factory = new OutputControllerFactory(builder);
            var updates = 0;
            factory.OutputControllerUpdated += (sender, args) => updates++;

            builder.FindDevices();
            var controller = (OsmController)builder.GetControllers().Single();
            Assert.Equal(1, controller.Address);
            Assert.Equal(1, updates);
            Assert.Same(controller, factory.GetOutputController());

            var commands = new ModbusCommands(Bus.Port);
            // Both objects use the same serial port, so the controller's connection is closed
            // before the separate ModbusCommands opens it.
            controller.Disconnect();
            commands.Connect();
            commands.ModbusDriver.HoldingRegister.WriteUInt16(1, 13, 90);
            commands.Disconnect();
            // With register 13 changed from 42 to 90, the rescan leaves no output controller.
            builder.FindDevices();
            Assert.Null(factory.GetOutputController());

            commands.Connect();
            // Puts 42 back, which the first test reads from register 13.
            commands.ModbusDriver.HoldingRegister.WriteUInt16(1, 13, 42);
            commands.Disconnect();
        }

        [Fact]
        public void CountedMoveOutputCurrentInputsAndALostDevice()
        {
            var commands = new ModbusCommands(Bus.Port);
            var controller = new OsmController(commands, 1);
            controller.Connect();
            try
            {
                var registers = commands.ModbusDriver.HoldingRegister;
                controller.SetFrequency(2000);
                controller.SetCcwDirection();
                var start = controller.GetPosition();
                controller.SetNumberOfSteps(300);
                controller.MoveNumberOfSteps();
                // Checked right after the start, so the move must still be counting.
                Assert.NotEqual(0u, controller.GetRemainingSteps());
                Bus.WaitUntil(() => controller.GetRemainingSteps() == 0);
                Assert.Equal(start + 300, controller.GetPosition());

                controller.SetOutputOn();
                // 0x0006 and 0x0003 are the output and enable registers of ModbusCommands, read
                // raw to see what the controller methods wrote.
                Assert.Equal(1, registers.ReadUInt16(1, 0x0006));
                controller.SetCurrentDisable();
                Assert.Equal(0, registers.ReadUInt16(1, 0x0003));
                controller.SetCurrentEnable();
                Assert.Equal(1, registers.ReadUInt16(1, 0x0003));

                controller.MoveToInput2();
                Bus.WaitUntil(controller.GetInput2State);
                Assert.False(controller.GetInput1State());
                Assert.False(controller.GetStepInputState());

                // Address 9 has no controller, and with Retries at 0 each read fails quickly. The
                // getters then return 0 and true instead of throwing, and DeviceNotFound is raised
                // once for both failures.
                var lost = new OsmController(commands, 9);
                var events = 0;
                lost.DeviceNotFound += (sender, args) => events++;
                commands.Retries = 0;
                Assert.Equal(0u, lost.GetRemainingSteps());
                Assert.True(lost.GetInput1State());
                Assert.Equal(1, events);
            }
            finally
            {
                controller.Disconnect();
            }
        }
    }
}
