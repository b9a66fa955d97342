/*
 * Wraps one Modbus driver so that each controller setting, motion command or readout is a single
 * holding-register access at a slave address given with every call. The setters and the private
 * Run both end in Write, a 16-bit write. The step count, position and remaining steps are 32-bit
 * values read and written through the driver's UInt32/Int32 calls, which is why their registers
 * sit two apart. Nothing is cached or checked here, and every call goes straight to the line, so
 * Connect must come first. The timeout and retry properties belong to the driver, so they apply to
 * every controller that shares this object.
 */
using ZenneLix;

namespace OsmStepMotorController
{
    /// <summary>
    /// Commands of the OSM-17RA/42RA/88RA step motor controllers on one Modbus RTU line. Every
    /// method is one holding-register write or read at the slave address given first; the
    /// driver may be shared by all controllers on the port.
    /// </summary>
    public class ModbusCommands
    {
        public enum Direction { Cw, Ccw }

        /// <summary>
        /// Codes written to CommandRegister by Run. The controller acts on the write itself, so
        /// each move starts with the speed, direction and step count that were set beforehand.
        /// </summary>
        private enum Command : ushort
        {
            Stop = 0x00,
            Move = 0x01,
            MoveN = 0x02,
            MoveStep = 0x03,
            MoveIn1 = 0x09,
            MoveIn2 = 0x0A,
            Reset = 0x0C,
            MoveIn1N = 0x0D,
            MoveIn2N = 0x0E,
            MoveStepN = 0x10,
            SaveParameters = 0x13
        }

        private const ushort EnableRegister = 0x0003;
        private const ushort DirectionRegister = 0x0004;
        private const ushort CommandRegister = 0x0005;
        private const ushort OutputRegister = 0x0006;
        private const ushort MicrostepRegister = 0x0007;
        private const ushort SpeedRegister = 0x4001;
        private const ushort StartSpeedRegister = 0x4002;
        private const ushort AccelRegister = 0x4003;
        private const ushort EndSpeedRegister = 0x4004;
        private const ushort CurrentRegister = 0x4005;
        private const ushort StepsBefDecelRegister = 0x4007;
        private const ushort StepsNumberRegister = 0x8000;
        private const ushort PositionRegister = 0x8002;
        private const ushort StepsCounterRegister = 0x8004;

        public ModbusDriver ModbusDriver { get; private set; }

        /// <summary>
        /// Only builds the driver for the named port. The port is opened later by Connect.
        /// </summary>
        public ModbusCommands(string portName)
        {
            ModbusDriver = new ModbusDriver(portName);
        }

        public string PortName
        {
            get { return ModbusDriver.PortName; }
            set { ModbusDriver.PortName = value; }
        }

        public int TimeOut
        {
            get { return ModbusDriver.TimeOut; }
            set { ModbusDriver.TimeOut = value; }
        }

        /// <summary>
        /// Shared by every controller on this object. The tests set it to 0 so that a slave that
        /// does not answer fails after a single attempt.
        /// </summary>
        public int Retries
        {
            get { return ModbusDriver.Retries; }
            set { ModbusDriver.Retries = value; }
        }

        public int WaitToRetry
        {
            get { return ModbusDriver.WaitToRetry; }
            set { ModbusDriver.WaitToRetry = value; }
        }

        public bool IsConnected
        {
            get { return ModbusDriver.IsConnected; }
        }

        public void Connect()
        {
            ModbusDriver.Connect();
        }

        public void Disconnect()
        {
            ModbusDriver.Disconnect();
        }

        public void SetStartSpeed(byte address, ushort value)
        {
            Write(address, StartSpeedRegister, value);
        }

        public void SetEndSpeed(byte address, ushort value)
        {
            Write(address, EndSpeedRegister, value);
        }

        public void SetSpeed(byte address, ushort value)
        {
            Write(address, SpeedRegister, value);
        }

        public void SetAcceleration(byte address, ushort value)
        {
            Write(address, AccelRegister, value);
        }

        public void SetDecelerationSteps(byte address, ushort value)
        {
            Write(address, StepsBefDecelRegister, value);
        }

        /// <summary>
        /// The byte is widened to a 16-bit register value, with no range check.
        /// </summary>
        public void SetMicrostep(byte address, byte value)
        {
            Write(address, MicrostepRegister, value);
        }

        /// <summary>
        /// The only 32-bit setter, so it calls the driver directly rather than Write. In the tests,
        /// MoveNumberOfSteps uses this count: 300 steps set here raise the position by 300.
        /// </summary>
        public void SetNumberOfSteps(byte address, uint value)
        {
            ModbusDriver.HoldingRegister.WriteUInt32(address, StepsNumberRegister, value);
        }

        public void SetCurrent(byte address, ushort value)
        {
            Write(address, CurrentRegister, value);
        }

        /// <summary>
        /// Writes 1 to the enable register, and CurrentDisable writes 0. The tests read back
        /// exactly these values.
        /// </summary>
        public void CurrentEnable(byte address)
        {
            Write(address, EnableRegister, 1);
        }

        public void CurrentDisable(byte address)
        {
            Write(address, EnableRegister, 0);
        }

        /// <summary>
        /// The raw byte goes to the register unchanged, with no range check.
        /// </summary>
        public void SetDirection(byte address, byte direction)
        {
            Write(address, DirectionRegister, direction);
        }

        public void SetOutput(byte address, ushort value)
        {
            Write(address, OutputRegister, value);
        }

        public void Move(byte address)
        {
            Run(address, Command.Move);
        }

        /// <summary>
        /// Starts a counted move. The remaining-steps count falls to 0 when the move ends, which is
        /// how the tests know it has finished.
        /// </summary>
        public void MoveNumberOfSteps(byte address)
        {
            Run(address, Command.MoveN);
        }

        public void MoveNumberOfStepsToStepInput(byte address)
        {
            Run(address, Command.MoveStepN);
        }

        public void MoveToStepInput(byte address)
        {
            Run(address, Command.MoveStep);
        }

        public void MoveToIn1(byte address)
        {
            Run(address, Command.MoveIn1);
        }

        public void MoveToIn2(byte address)
        {
            Run(address, Command.MoveIn2);
        }

        public void MoveNumberOfStepsToIn1(byte address)
        {
            Run(address, Command.MoveIn1N);
        }

        public void MoveNumberOfStepsToIn2(byte address)
        {
            Run(address, Command.MoveIn2N);
        }

        /// <summary>
        /// Stop, Reset and SaveParametersToMemory are command codes like the moves, so each one is
        /// a single write to CommandRegister.
        /// </summary>
        public void Stop(byte address)
        {
            Run(address, Command.Stop);
        }

        public void Reset(byte address)
        {
            Run(address, Command.Reset);
        }

        public void SaveParametersToMemory(byte address)
        {
            Run(address, Command.SaveParameters);
        }

        /// <summary>
        /// Steps left until the running counted command ends.
        /// </summary>
        public uint GetRemainingSteps(byte address)
        {
            // Unsigned 32-bit read, polled by the tests until it reaches 0.
            return ModbusDriver.HoldingRegister.ReadUInt32(address, StepsCounterRegister);
        }

        public int GetPosition(byte address)
        {
            // Signed, because moves in either direction change it. Returned as read, with no
            // offset applied here.
            return ModbusDriver.HoldingRegister.ReadInt32(address, PositionRegister);
        }

        private void Run(byte address, Command command)
        {
            Write(address, CommandRegister, (ushort)command);
        }

        /// <summary>
        /// All 16-bit writes pass through here, and any exception from the driver reaches the
        /// caller unchanged.
        /// </summary>
        private void Write(byte address, ushort register, ushort value)
        {
            ModbusDriver.HoldingRegister.WriteUInt16(address, register, value);
        }
    }
}
