using System;
using System.IO.Ports;
using ZenneLix.Exceptions;
using Modbus.Device;

namespace ZenneLix
{
	/// <summary>
	/// Wraps the NModbus RTU master and its serial port, turning library failures into the driver's
	/// own exceptions.
	/// </summary>
	internal class NModbusAdapter
	{
		/// <summary>
		/// Appended to message of all exceptions of current class.
		/// </summary>
		private const string AppName = "SoltazoModbusControl: \n";

		/// <summary>
		/// ModbusSerialMaster instance which implements logic of modbus communication process.
		/// </summary>
		private readonly Modbus.Device.IModbusSerialMaster _modbusSerialMaster;

		/// <summary>
		/// SerialPort instance for serial communication.
		/// </summary>
		private readonly SerialPort _serialPort;

		/// <summary>
		/// Represents connection status.
		/// </summary>
		private ConnectionStatus _connectionStatus;

		/// <summary>
		/// Time to wait for a response when sending data. If the timeout time is reached and no data has been received an exception is thrown on the read request.
		/// </summary>
		public int TimeOut
		{
			// Reports only the read timeout; the setter keeps read and write equal, so the read
			// timeout stands for both.
			get { return _modbusSerialMaster.Transport.ReadTimeout; }
			set
			{
				_modbusSerialMaster.Transport.ReadTimeout = value;
				_modbusSerialMaster.Transport.WriteTimeout = value;
			}
		}

		/// <summary>
		/// Number of times to retry sending/receiving data after a failure.
		/// </summary>
		public int Retries
		{
			get { return _modbusSerialMaster.Transport.Retries; }
			set { _modbusSerialMaster.Transport.Retries = value; }
		}

		/// <summary>
		/// Number of milliseconds to wait to retry. 
		/// </summary>
		public int WaitToRetry
		{
			get { return _modbusSerialMaster.Transport.WaitToRetryMilliseconds; }
			set { _modbusSerialMaster.Transport.WaitToRetryMilliseconds = value; }
		}

		/// <summary>
		/// Represents the connection status of the modbus object to device and serial port.
		/// </summary>
		public bool IsConnected
		{
			// Tracks only what Connect and Disconnect recorded; the physical link is not checked.
			get { return _connectionStatus == ConnectionStatus.Connected; }
		}

		/// <summary>
		///		Gets or sets the port for communications, including but not limited to all available 
		///		COM ports.
		/// </summary>
		/// <exception cref="InvalidOperationException"/>
		public string PortName
		{
			get { return _serialPort.PortName; }
			set
			{
				try
				{
					// The serial port refuses a new name while it is open; the rethrow adds a hint
					// to disconnect first.
					_serialPort.PortName = value;
				}
				catch (InvalidOperationException ex)
				{
					throw new InvalidOperationException(ex.Message + "\nUse Disconnect() method before changing port name.");
				}
			}
		}

		/// <summary>
		///		Gets or sets the serial baud rate.
		/// </summary>
		/// <exception cref="InvalidOperationException"/>
		public int BaudRate
		{
			get { return _serialPort.BaudRate; }
			set
			{
				try
				{
					// Same rule as PortName: the baud rate cannot change while the port is open.
					_serialPort.BaudRate = value;
				}
				catch (InvalidOperationException ex)
				{
					throw new InvalidOperationException(ex.Message + "\nUse Disconnect() method before changing baud rate.");
				}
			}
		}

		/// <summary>
		///		Create simple instance of NModbusAdapter in acos RTU-mode. More information about Modbus and RTU mode read at http://www.modbus.org .
		/// </summary>
		/// <param name="portName">
		///		Serial port identifier. Example: COM1, COM2 ...
		/// </param>
		/// <param name="baudRate">
		///		The serial port baud rate is configured with this property. The default value, 57600, is the standard baud rate used by most Modbus networks.
		/// </param>
		public NModbusAdapter(string portName, int baudRate)
			: this(portName, baudRate, Parity.None, 8, StopBits.One)
		{
		}

		/// <summary>
		/// Create detailed instance of NModbusAdapter in acos RTU-mode. More information about Modbus and RTU mode read at http://www.modbus.org .
		/// </summary>
		/// <param name="portName">
		/// Serial port identifier. Example: COM1, COM2 ...
		/// </param>
		/// <param name="baudRate">
		///	The serial port baud rate is configured with this property. The default value, 57600, is the standard baud rate used by most Modbus networks.
		/// </param>
		/// <param name="parity">
		/// Determines parity-checking protocol.
		/// </param>
		/// <param name="dataBits">
		/// Amount of data bits transmitted per byte.
		/// </param>
		/// <param name="stopBits">
		/// Number of stop bits transmitted per byte.
		/// </param>
		public NModbusAdapter(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
		{
			// Default framing is no parity, 8 data bits and one stop bit.
			_serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
			// Creates the master in RTU mode on this port; the transport settings below rely on it
			// already existing.
			_modbusSerialMaster = ModbusSerialMaster.CreateRtu(_serialPort);
			_connectionStatus = ConnectionStatus.Disconnected;

			// Must come after the master is created, because these setters write to its transport.
			TimeOut = 300;
			Retries = 3;
			WaitToRetry = 250;
		}

		/// <summary>
		/// Open the serial port with current settings and set connection status to Connected.
		/// </summary>
		/// <exception cref="ConnectionException"/>
		public void Connect()
		{
			// Only a disconnected adapter may connect; a second Connect throws rather than
			// reopening the port.
			if (_connectionStatus == ConnectionStatus.Disconnected)
			{
				try
				{
					_serialPort.Open();
					// Status changes only after Open succeeds, so a failed open leaves the adapter
					// disconnected.
					_connectionStatus = ConnectionStatus.Connected;
				}
				catch (Exception)
				{
					// Any failure while opening, whether a bad name, a busy port or missing
					// access, becomes the same ConnectionException.
					throw new ConnectionException(AppName + "The serial port is unavailable. Connect failed.");
				}
			}
			else
			{
				throw new ConnectionException(AppName + "The modbus connection already connected.");
			}
		}

		/// <summary>
		/// Close the serial port and set connection status to Disconnected.
		/// </summary>
		/// <exception cref="ConnectionException"/>
		public void Disconnect()
		{
			// Unlike Connect there is no state check, so calling Disconnect twice just closes the
			// port again.
			try
			{
				_serialPort.Close();
				_connectionStatus = ConnectionStatus.Disconnected;
			}
			catch (Exception)
			{
				throw new ConnectionException(AppName + "The serial port is unavailable. Disconnect failed.");
			}
		}



		#region Write Methods

		/// <summary>
		/// Write a Byte value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">Ubyte type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public void WriteByte(byte slaveAddress, ushort registerAddress, byte value)
		{
			// Checked before the try block, so a disconnected adapter throws ConnectionException
			// instead of a write error.
			TestConnection();
			try
			{
				// Only the low byte carries the value; the register receives it zero-extended to
				// 16 bits.
				_modbusSerialMaster.WriteSingleRegister(slaveAddress, registerAddress, value);
			}
			catch (TimeoutException)
			{
				// A timeout is reported as no response and includes the current timeout in the
				// message.
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				// Every other failure, including a device exception reply, becomes
				// RegisterWritingException.
				ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.Byte);
			}
		}

		/// <summary>
		/// Write an SByte value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave device address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">Ubyte type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public void WriteSByte(byte slaveAddress, ushort registerAddress, sbyte value)
		{
			TestConnection();
			try
			{
				// The conversion gives the sbyte's two's complement pattern, so -1 is sent as
				// 65535.
				_modbusSerialMaster.WriteSingleRegister(slaveAddress, registerAddress, ByteOperations.SByteToUInt16(value));
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.SByte);
			}
		}

		/// <summary>
		/// Write an UInt16 value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">UInt16 type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public void WriteUInt16(byte slaveAddress, ushort registerAddress, ushort value)
		{
			TestConnection();
			try
			{
				_modbusSerialMaster.WriteSingleRegister(slaveAddress, registerAddress, value);
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.UInt16);
			}
		}

		/// <summary>
		/// Write an Int16 value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave device address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">Int16 type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public void WriteInt16(byte slaveAddress, ushort registerAddress, short value)
		{
			TestConnection();
			try
			{
				// The register gets the two's complement bits of the value, so -2 is sent as
				// 65534.
				_modbusSerialMaster.WriteSingleRegister(slaveAddress, registerAddress, ByteOperations.Int16ToUInt16(value));
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.Int16);
			}
		}

		/// <summary>
		/// Write an UInt32 value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">UInt32 type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public void WriteUInt32(byte slaveAddress, ushort registerAddress, uint value)
		{
			TestConnection();
			try
			{
				// Writes two registers starting at registerAddress, high word first; 70000 is sent
				// as 1 then 4464.
				_modbusSerialMaster.WriteMultipleRegisters(slaveAddress, registerAddress, ByteOperations.UInt32ToTwoRegister(value));
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.UInt32);
			}
		}

		/// <summary>
		/// Write an Int32 value to Holding Register.
		/// </summary>
		/// <param name="slaveAddress">Modbus slave device address</param>
		/// <param name="registerAddress">The address of the holding register</param>
		/// <param name="value">Int32 type value</param>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterWritingException"/>
		public void WriteInt32(byte slaveAddress, ushort registerAddress, int value)
		{
			TestConnection();
			try
			{
				// Negative values go out as their unsigned bit pattern, so -1 becomes 65535 and
				// 65535.
				_modbusSerialMaster.WriteMultipleRegisters(slaveAddress, registerAddress, ByteOperations.Int32ToTwoRegister(value));
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterWritingException(slaveAddress, registerAddress, value, SupportedTypes.Int32);
			}
		}

		#endregion

		#region Holding Register Read  Methods

		/// <summary>
		/// Read a Byte value.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the holding register
		/// </param>
		/// <returns>Byte type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public byte ReadByte_HoldingRegisters(byte slaveAddress, ushort registerAddress)
		{
			// The connection check comes first, so a disconnected adapter throws
			// ConnectionException, not a read error.
			TestConnection();
			// The default is only returned if a handler below did not throw, and every handler
			// here does throw.
			byte result = 0;
			try
			{
				var holdingRegisters = _modbusSerialMaster.ReadHoldingRegisters(slaveAddress, registerAddress, 1);
				// The cast drops the high byte of the register.
				result = (byte)holdingRegisters[0];
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Byte);
			}
			return result;
		}

		/// <summary>
		/// Read a SByte value from Holding Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave device address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the holding register
		/// </param>
		/// <returns>SByte type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public sbyte ReadSByte_HoldingRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			sbyte result = 0;
			try
			{
				var holdingRegisters = _modbusSerialMaster.ReadHoldingRegisters(slaveAddress, registerAddress, 1);
				// The low 8 bits are taken as signed, so 0x00FF reads as -1 and 0x0080 as -128.
				result = ByteOperations.UInt16ToSByte(holdingRegisters[0]);
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.SByte);
			}
			return result;
		}

		/// <summary>
		/// Read a UInt16 value from Holding Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave device address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the holding register
		/// </param>
		/// <returns>UInt16 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public ushort ReadUInt16_HoldingRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			ushort result = 0;
			try
			{
				var holdingRegisters = _modbusSerialMaster.ReadHoldingRegisters(slaveAddress, registerAddress, 1);
				result = holdingRegisters[0];
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.UInt16);
			}
			return result;
		}

		/// <summary>
		/// Read a Int16 value from Holding Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave device address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the holding register
		/// </param>
		/// <returns>Int16 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public short ReadInt16_HoldingRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			short result = 0;
			try
			{
				var holdingRegisters = _modbusSerialMaster.ReadHoldingRegisters(slaveAddress, registerAddress, 1);
				// Reads the register's bits as signed, so 65535 gives -1.
				result = ByteOperations.UInt16ToInt16(holdingRegisters[0]);
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Int16);
			}
			return result;
		}

		/// <summary>
		/// Read a UInt32 value from Holding Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the holding register
		/// </param>
		/// <returns>UInt32 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public uint ReadUInt32_HoldingRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			uint result = 0;
			try
			{
				// Reads two registers; the device must keep the high word at registerAddress and
				// the low word at the next address.
				var holdingRegisters = _modbusSerialMaster.ReadHoldingRegisters(slaveAddress, registerAddress, 2);
				// For example, registers 1 and 4464 give 1 * 65536 + 4464 = 70000.
				result = ByteOperations.TwoRegisterToUInt32(holdingRegisters);
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.UInt32);
			}
			return result;
		}

		/// <summary>
		/// Read a Int32 value from Holding Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave device address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the holding register
		/// </param>
		/// <returns>Int32 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public int ReadInt32_HoldingRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			int result = 0;
			try
			{
				var holdingRegisters = _modbusSerialMaster.ReadHoldingRegisters(slaveAddress, registerAddress, 2);
				// The 32 bits are taken as signed, so 65535 and 65535 give -1.
				result = ByteOperations.TwoRegisterToInt32(holdingRegisters);
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Int32);
			}
			return result;
		}
		#endregion

		#region Input Register Read Methods
		/// <summary>
		/// Read a Byte value from Input Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the input register
		/// </param>
		/// <returns>Byte type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public byte ReadByte_InputRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			byte result = 0;
			try
			{
				// Same decoding as the holding register version, but uses the read input registers
				// request.
				var inputRegisters = _modbusSerialMaster.ReadInputRegisters(slaveAddress, registerAddress, 1);
				result = (byte)inputRegisters[0];
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Byte);
			}
			return result;
		}

		/// <summary>
		/// Read a SByte value from Input Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave device address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the input register
		/// </param>
		/// <returns>SByte type value</returns>
		public sbyte ReadSByte_InputRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			sbyte result = 0;
			try
			{
				var inputRegisters = _modbusSerialMaster.ReadInputRegisters(slaveAddress, registerAddress, 1);
				result = ByteOperations.UInt16ToSByte(inputRegisters[0]);
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.SByte);
			}
			return result;
		}

		/// <summary>
		/// Read a UInt16 value from Input Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave device address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the input register
		/// </param>
		/// <returns>UInt16 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public ushort ReadUInt16_InputRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			ushort result = 0;
			try
			{
				var inputRegisters = _modbusSerialMaster.ReadInputRegisters(slaveAddress, registerAddress, 1);
				result = inputRegisters[0];
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.UInt16);
			}
			return result;
		}

		/// <summary>
		/// Read a Int16 value from Input Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the input register
		/// </param>
		/// <returns>Int16 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public short ReadInt16_InputRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			short result = 0;
			try
			{
				var inputRegister = _modbusSerialMaster.ReadInputRegisters(slaveAddress, registerAddress, 1);
				result = ByteOperations.UInt16ToInt16(inputRegister[0]);
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Int16);
			}
			return result;
		}

		/// <summary>
		/// Read a UInt32 value from Input Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave device address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the input register
		/// </param>
		/// <returns>UInt32 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public uint ReadUInt32_InputRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			uint result = 0;
			try
			{
				// Two input registers, high word first, decoded the same way as the holding
				// register version.
				var inputRegisters = _modbusSerialMaster.ReadInputRegisters(slaveAddress, registerAddress, 2);
				result = ByteOperations.TwoRegisterToUInt32(inputRegisters);
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.UInt32);
			}
			return result;
		}

		/// <summary>
		/// Read a Int32 value from Input Register.
		/// </summary>
		/// <param name="slaveAddress">
		/// Modbus slave address
		/// </param>
		/// <param name="registerAddress">
		/// The address of the input register
		/// </param>
		/// <returns>Int32 type value</returns>
		/// <exception cref="ConnectionException"/>
		/// <exception cref="DeviceIsNotRespondingException"/>
		/// <exception cref="RegisterReadingException"/>
		public int ReadInt32_InputRegisters(byte slaveAddress, ushort registerAddress)
		{
			TestConnection();
			int result = 0;
			try
			{
				var inputRegisters = _modbusSerialMaster.ReadInputRegisters(slaveAddress, registerAddress, 2);
				result = ByteOperations.TwoRegisterToInt32(inputRegisters);
			}
			catch (TimeoutException)
			{
				ThrowDeviceIsNotRespondingException();
			}
			catch (Exception)
			{
				ThrowRegisterReadingException(slaveAddress, registerAddress, SupportedTypes.Int32);
			}
			return result;
		}

		#endregion

		#region Inner

		private void ThrowDeviceIsNotRespondingException()
		{
			// Builds the message from the current timeout, so it shows the value in force at the
			// time of the failure.
			throw new DeviceIsNotRespondingException(TimeOut);
		}

		/// <summary>
		/// The value is widened to long so a single method can report every supported type in the
		/// message.
		/// </summary>
		private static void ThrowRegisterWritingException(byte slaveAddress, ushort registerAddress, long value, SupportedTypes type)
		{
			throw new RegisterWritingException(GenLogMessage(slaveAddress, registerAddress, value, type.ToString()));
		}

		private static void ThrowRegisterReadingException(byte slaveAddress, ushort registerAddress, SupportedTypes type)
		{
			throw new RegisterReadingException(GenLogMessage(slaveAddress, registerAddress, type.ToString()));
		}

		/// <summary>
		/// Format: [value: {0} | slave address: {1} | register address {2} | type: {3}]
		/// </summary>
		/// <param name="slaveAddress"> Modbus slave address</param>
		/// <param name="registerAddress">The address of the input register</param>
		/// <param name="value">Modbus value</param>
		/// <param name="valueType">Modbus value type</param>
		/// <returns>Information about preview call in the readable string  </returns>
		private static string GenLogMessage(byte slaveAddress, ushort registerAddress, long value, string valueType)
		{
			// Example: "Info: [value: 5 | slave address: 1 | register address 10 | type: UInt16]".
			const string valuesTemplate = "Info: [value: {0} | slave address: {1} | register address {2} | type: {3}]";
			return String.Format(valuesTemplate, value, slaveAddress, registerAddress, valueType);
		}

		/// <summary>
		/// Format: [slave address: {0} | register address {1} | type: {2}]
		/// </summary>
		/// <param name="slaveAddress"> Modbus slave address</param>
		/// <param name="registerAddress">The address of the input register</param>
		/// <param name="valueType">Read value type</param>
		/// <returns>Information about preview call in the readable string  </returns>
		private static string GenLogMessage(byte slaveAddress, ushort registerAddress, string valueType)
		{
			return String.Format("Info: [slave address: {0} | register address {1} | type: {2}]", slaveAddress, registerAddress, valueType);
		}

		/// <summary>
		/// Test whether the connection is established.
		/// </summary>
		/// <exception cref="ConnectionException"/>
		private void TestConnection()
		{
			// Only the recorded status is checked, not whether the serial port is still open.
			if (_connectionStatus == ConnectionStatus.Disconnected)
			{
				throw new ConnectionException(AppName + "Driver is not connected. Use Connect() method.");
			}
		}

		#endregion

		#region Inner type

		private enum ConnectionStatus
		{
			Connected,
			Disconnected
		}

		/// <summary>
		/// The names are printed with ToString in error messages, so renaming a member changes the
		/// message text.
		/// </summary>
		private enum SupportedTypes
		{
			Byte,
			SByte,
			UInt16,
			Int16,
			UInt32,
			Int32
		}

		#endregion
	}
}
