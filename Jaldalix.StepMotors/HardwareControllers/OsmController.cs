/*
 * Drives one Modbus stepper controller at a fixed address over a ModbusCommands connection that
 * several controllers on one port can share. Write commands go through RunModbusCommand, which
 * either rethrows a failure or turns it into DeviceNotFound, depending on
 * EventWithoutExceptionEnabled. Reads catch every failure, raise DeviceNotFound and return a
 * fallback value. DeviceNotFound is raised at most once until Connect clears the latch. Connect
 * should run before any command so that the connection is open and its retries, timeout and UART
 * delay are set.
 */
using System;
using System.Threading;
using OsmStepMotorController;
using Jaldalix.OxLogger;

namespace Jaldalix.StepMotors.HardwareControllers
{
    public class OsmController : IController
    {
        /// <summary>
        /// Milliseconds slept after each successful write command, but only when
        /// PauseAfterCommandEnabled is true, and that flag starts false.
        /// </summary>
        public int PauseAfterCommand { get; set; }
        public bool PauseAfterCommandEnabled { get; set; }
        /// <summary>
        /// Starts false, so write failures are rethrown to the caller; when true they are swallowed
        /// and reported through DeviceNotFound instead.
        /// </summary>
        public bool EventWithoutExceptionEnabled { get; set; }

        public byte Address
        {
            get { return _address; }
        }

        private readonly byte _address;
        /// <summary>
        /// Latch: once set, further failures raise no event, and only Connect clears it.
        /// </summary>
        private bool _isDeviceNotFound;

        private enum ConnectionStates { Connected, DeviceNotFound, Disconnected }
        private readonly ModbusCommands _controllerDriver;

        /// <summary>
        /// Starts as DeviceNotFound; SetConnectionState acts only when the state changes.
        /// </summary>
        private ConnectionStates _connectionState;

        /// <summary>
        /// Zero means not read yet, so the ID is cached only after a successful non-zero read, and
        /// a zero reading or a failure leads to a new read on the next access.
        /// </summary>
        private byte _deviceId;

        public byte DeviceId
        {
            get
            {
                if (_deviceId != 0)
                {
                    return _deviceId;
                }

                try
                {
                    _deviceId = _controllerDriver.ModbusDriver.HoldingRegister.ReadByte(Address, 13);
                    return _deviceId;
                }
                catch (Exception)
                {
                    // A failure returns 0 rather than throwing, so callers such as
                    // OutputControllerFactory see an ID of 0.
                    OnDeviceNotFound(EventArgs.Empty);
                }

                return 0;
            }
        }
        
        /// <summary>
        /// The address defaults to 1, the same single address the device search probes by default.
        /// </summary>
        public OsmController(ModbusCommands controllerDriver, byte address = 1)
        {
            _address = address;

            // The same instance may be passed to several controllers; OsmControllerBuilder shares
            // one per port.
            _controllerDriver = controllerDriver;
            _connectionState = ConnectionStates.DeviceNotFound;

            _isDeviceNotFound = false;

            PauseAfterCommand = 25;
        }

        /// <summary>
        /// Writes holding register 0x4000, and Connect sends 4 here when it first opens the
        /// connection.
        /// </summary>
        public void SetUARTDelay(ushort value)
        {
            RunModbusCommand(() =>
                {
                    _controllerDriver.ModbusDriver.HoldingRegister.WriteUInt16(Address, 0x4000, value);
                });
        }

        public bool GetStepInputState()
        {
            try
            {
                // Reads holding register 0x8 and compares it with a fixed value. GetInput1State
                // and GetInput2State read the same register against other values, so for any one
                // register value at most one of the three holds.
                return _controllerDriver.ModbusDriver.HoldingRegister.ReadByte(Address, 0x8) == 2;
            }
            catch (Exception)
            {
                OnDeviceNotFound(EventArgs.Empty);
                // A failed read reports true, as do the two input reads below.
                return true;
            }
        }

        public bool GetInput1State()
        {
            try
            {
                return _controllerDriver.ModbusDriver.HoldingRegister.ReadByte(Address, 0x8) == 61;
            }
            catch (Exception)
            {
                OnDeviceNotFound(EventArgs.Empty);
                return true;
            }
        }

        public bool GetInput2State()
        {
            try
            {
                return _controllerDriver.ModbusDriver.HoldingRegister.ReadByte(Address, 0x8) == 59;
            }
            catch (Exception)
            {
                OnDeviceNotFound(EventArgs.Empty);
                return true;
            }
        }

        public void SetStartFrequency(ushort value)
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetStartSpeed(Address, value);
            });
        }

        public void SetEndFrequency(ushort value)
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetEndSpeed(Address, value);
            });
        }

        public void SetFrequency(ushort value)
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetSpeed(Address, value);
                _controllerDriver.SetSpeed(Address, value);
            });
        }

        public void SetAcceleration(ushort value)
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetAcceleration(Address, value);
            });
        }

        public void SetDecelerationSteps(ushort value)
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetDecelerationSteps(Address, value);
            });
        }

        public void SetMicroStep(byte microStep)
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetMicrostep(Address, microStep);
            });
        }

        public void SetNumberOfSteps(uint numberOfSteps)
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetNumberOfSteps(Address, numberOfSteps);
            });
        }

        public void SetCurrent(ushort value)
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetCurrent(Address, value);
            });
        }

        public void SetCurrentEnable()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.CurrentEnable(Address);
            });
        }

        public void SetCurrentDisable()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.CurrentDisable(Address);
            });
        }
        
        public void Move()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.Move(Address);
            });
        }

        public void MoveNumberOfSteps()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.MoveNumberOfSteps(Address);
            });
        }

        public void MoveNumberOfStepsToStepInput()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.MoveNumberOfStepsToStepInput(Address);
            });
        }

        public void MoveToStepInput()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.MoveToStepInput(Address);
            });
        }

        public void MoveToInput1()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.MoveToIn1(Address);
            });
        }

        public void MoveToInput2()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.MoveToIn2(Address);
            });
        }

        public void MoveNumberOfStepsToIn1()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.MoveNumberOfStepsToIn1(Address);
            });
        }

        public void MoveNumberOfStepsToIn2()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.MoveNumberOfStepsToIn2(Address);
            });
        }

        public void Stop()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.Stop(Address);
            });
        }

        public void SetCwDirection()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetDirection(Address, (byte)OsmStepMotorController.ModbusCommands.Direction.Cw);
            });
        }

        public void SetCcwDirection()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetDirection(Address, (byte)OsmStepMotorController.ModbusCommands.Direction.Ccw);
            });
        }

        public void Reset()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.Reset(Address);
                // Blocks the calling thread for one second after the reset command, on top of any
                // PauseAfterCommand.
                Thread.Sleep(1000);
            });
        }

        public void SaveParameters()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SaveParametersToMemory(Address);
            });
        }

        public void SetOutputOn()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetOutput(Address, 1);
            });
        }

        public void SetOutputOff()
        {
            RunModbusCommand(() =>
            {
                _controllerDriver.SetOutput(Address, 0);
            });
        }

        public uint GetRemainingSteps()
        {
            try
            {
                return _controllerDriver.GetRemainingSteps(Address);
            }
            catch (Exception)
            {
                OnDeviceNotFound(EventArgs.Empty);
                // A failure returns 0, the same value as a finished move, after raising
                // DeviceNotFound.
                return 0;
            }            
        }

        public int GetPosition()
        {
            try
            {
                return _controllerDriver.GetPosition(Address);
            }
            catch (Exception)
            {
                OnDeviceNotFound(EventArgs.Empty);
                // A failure returns 0, which cannot be told apart from a real position of 0.
                return 0;
            }            
        }

        public event EventHandler DeviceNotFound;

        public void Connect()
        {
            // Clearing the latch first lets a later failure raise DeviceNotFound again.
            _isDeviceNotFound = false;

            // A shared connection already opened by another controller on the port is reused
            // without reapplying retries, timeout or UART delay.
            if (!_controllerDriver.IsConnected)
            {
                _controllerDriver.Connect();
                _controllerDriver.Retries = 3;
                _controllerDriver.TimeOut = 300;
                // This goes through RunModbusCommand, so with EventWithoutExceptionEnabled false a
                // failed write here throws out of Connect before the state becomes Connected.
                SetUARTDelay(4);
            }

            SetConnectionState(ConnectionStates.Connected);
        }

        public void Disconnect()
        {
            // Closes the shared connection, which also cuts off any other controller built on the
            // same ModbusCommands.
            _controllerDriver.Disconnect();
            SetConnectionState(ConnectionStates.Disconnected);
        }

        private void SetConnectionState(ConnectionStates value)
        {
            if (_connectionState != value)
            {
                _connectionState = value;

                // Disconnected has no case here and only updates the field.
                switch (_connectionState)
                {
                    case ConnectionStates.Connected:
                        Log.Write("Device connected", this);
                        break;
                    case ConnectionStates.DeviceNotFound:
                        OnDeviceNotFound(EventArgs.Empty);
                        break;
                }
            }
        }

        private void OnDeviceNotFound(EventArgs e)
        {
            if (!_isDeviceNotFound)
            {
                _isDeviceNotFound = true;
                Log.Write("Device not found", this, Log.MessageType.Error);

                EventHandler handler = DeviceNotFound;
                if (handler != null) handler(this, e);
            }
        }

        private void RunModbusCommand(Action action)
        {
            try
            {
                action();
                // The pause follows only a successful command; a failure skips it.
                if (PauseAfterCommandEnabled)
                {
                    Thread.Sleep(PauseAfterCommand);
                }
            }
            catch (Exception)
            {
                // Otherwise rethrows with a bare throw, so the caller sees the original exception
                // with its stack trace intact.
                if (EventWithoutExceptionEnabled)
                {
                    OnDeviceNotFound(EventArgs.Empty);
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
