/*
 * Scans every serial port that SerialPortControl reports, looking for Modbus devices that answer a
 * read at each address in a range, and returns the port and address pairs that replied. One
 * ModbusCommands instance is reused for the whole scan. For each port it is disconnected, pointed
 * at the port, connected and tuned before that port's addresses are probed, and it is disconnected
 * once more at the end. A port that fails to connect is skipped, and an address counts as found
 * only if TestDevice returns without throwing.
 */
using System;
using System.Collections.Generic;
using Jaldalix.OxLogger;
using OsmControl;
using OsmStepMotorController;

namespace Jaldalix.StepMotors.Factories
{
    internal class ModbusDevicesSearcher
    {
        private readonly SerialPortControl _serialPortControl;
        private readonly ModbusCommands _modbusCommands;

        public struct ModbusDeviceInfo
        {
            public string PortName;
            public byte Address;

            public ModbusDeviceInfo(byte address, string portName)
            {
                Address = address;
                PortName = portName;
            }
        }

        /// <summary>
        /// The port name given here is replaced by each scanned port before any connect, so it is
        /// not itself probed.
        /// </summary>
        public ModbusDevicesSearcher()
        {
            _modbusCommands = new ModbusCommands("COM1");
            _serialPortControl = new SerialPortControl();
        }

        /// <summary>
        /// With the default bounds only address 1 is probed on each port, and each reply adds its
        /// own entry to the result.
        /// </summary>
        public List<ModbusDeviceInfo> FindDevices(byte minAddress = 1, byte maxAddress = 1)
        {
            var modbusDeviceInfoList = new List<ModbusDeviceInfo>();

            List<string> ports = GetPorts();

            if (ports.Count == 0)
            {
                Log.Write("No ports available", this);
                return modbusDeviceInfoList;
            }

            foreach (string port in ports)
            {
                // Closes the link left open by the previous port so the same instance can be
                // pointed at the next one.
                _modbusCommands.Disconnect();

                _modbusCommands.PortName = port;

                try
                {
                    Log.Write(string.Format("Port {0} : Try to connect...", port), this);
                    _modbusCommands.Connect();
                    // Set once the port is open, ahead of the address probes below.
                    _modbusCommands.Retries = 3;
                    _modbusCommands.TimeOut = 300;
                    Log.Write("Connected", this);
                }
                catch (Exception)
                {
                    Log.Write("Port not available", this, Log.MessageType.Warning);
                    continue;
                }

                for (byte address = minAddress; address <= maxAddress; address++)
                {
                    try
                    {
                        Log.Write(string.Format("Address: {0} : Try to run modbus command...", address), this);

                        TestDevice(address);

                        modbusDeviceInfoList.Add(new ModbusDeviceInfo(address, port));
                        
                        Log.Write("Compatible modbus device is found!", this, Log.MessageType.Success);
                    }
                    catch (Exception)
                    {
                        Log.Write("It's not compatible modbus device", this, Log.MessageType.Warning);
                    }
                }
            }

            _modbusCommands.Disconnect();

            return modbusDeviceInfoList;
        }

        private List<string> GetPorts()
        {
            return _serialPortControl.FindCom();
        }
        
        /// <summary>
        /// Any exception here marks the address as not compatible, and a subclass can override this
        /// to use a different probe.
        /// </summary>
        protected virtual void TestDevice(byte address)
        {
            _modbusCommands.ModbusDriver.HoldingRegister.ReadByte(address, 5);
        }
    }
}
