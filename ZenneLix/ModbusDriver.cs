using System;

namespace ZenneLix
{
	/// <summary>
	/// Public entry point that wraps one NModbusAdapter and shares it between the holding and input
	/// register views, so both views always use the same port, timeout and connection state.
	/// </summary>
	public class ModbusDriver : IModbusDriver
	{
		/// <summary>
		/// Matches the timeout the adapter constructor already sets, so a new driver waits 300 ms
		/// for both read and write.
		/// </summary>
		private const int DefaultTimeOut = 300;
		private readonly NModbusAdapter _nModbus;

		private readonly Register _holdingRegister;
		private readonly Register _inputRegister;

		/// <summary>
		///		Create instance of ModbusDriver in acos RTU-mode. More information about Modbus and RTU mode read at http://www.modbus.org .
		/// </summary>
		/// <param name="portName">
		///		Serial port identifier. Example: COM1, COM2 ...
		/// </param>
		/// <param name="baudRate">
		///		The serial port baud rate is configured with this property. The default value, 57600, is the standard baud rate used by most Modbus networks.
		/// </param>
		/// <exception cref="ArgumentException"/>
		public ModbusDriver(string portName, int baudRate = 57600)
		{
			// Only builds the port; nothing is opened until Connect is called, so every register
			// call before that throws ConnectionException.
			_nModbus = new NModbusAdapter(portName, baudRate) { TimeOut = DefaultTimeOut };

			// Both register objects hold the same adapter, so disconnecting through the driver
			// also stops reads through InputRegister.
			_holdingRegister = new HoldingRegister(_nModbus);
			_inputRegister = new InputRegister(_nModbus);
		}

		/// <summary>
		/// Get HoldingRegister to read and write actions allocated in device.
		/// </summary>
		public Register HoldingRegister
		{
			get { return _holdingRegister; }
		}

		/// <summary>
		/// Get InputRegister to read values allocated in device.
		/// </summary>
		public Register InputRegister
		{
			get { return _inputRegister; }
		}

		/// <summary>
		/// Serial port identifier. Example: COM1, COM2 ...
		/// </summary>
		public string PortName
		{
			get { return _nModbus.PortName; }
			// The adapter rethrows InvalidOperationException while the port is open, so call
			// Disconnect before changing the port name.
			set { _nModbus.PortName = value; }
		}

		/// <summary>
		/// The serial port baud rate is configured with this property. The default value, 57600, is the standard baud rate used by most Modbus networks. 
		/// </summary>
		public int BaudRate
		{
			get { return _nModbus.BaudRate; }
			// Same rule as PortName: changing the baud rate on an open port throws
			// InvalidOperationException.
			set { _nModbus.BaudRate = value; }
		}

		/// <summary>
		///	Time to wait for a response when sending data. If the timeout time is reached and no data has been received an exception is thrown on the read request.
		/// </summary>
		public int TimeOut
		{
			get { return _nModbus.TimeOut; }
			// Sets both the read and the write timeout of the transport to this value in
			// milliseconds.
			set { _nModbus.TimeOut = value; }
		}

		/// <summary>
		/// True only between a successful Connect and the next Disconnect.
		/// </summary>
		public bool IsConnected
		{
			get { return _nModbus.IsConnected; }
		}

		/// <summary>
		/// Number of times to retry sending/receiving data after a failure.
		/// </summary>
		public int Retries
		{
			get { return _nModbus.Retries; }
			set { _nModbus.Retries = value; }
		}

		/// <summary>
		/// Number of milliseconds to wait to retry. 
		/// </summary>
		public int WaitToRetry
		{
			get { return _nModbus.WaitToRetry; }
			set { _nModbus.WaitToRetry = value; }
		}

		/// <summary>
		/// Open the serial port with current settings and set connection status to Connected.
		/// </summary>
		/// <exception cref="Exceptions.ConnectionException"/>
		public void Connect()
		{
			// Throws ConnectionException if already connected, so a second Connect without a
			// Disconnect never reopens the port.
			_nModbus.Connect();
		}

		/// <summary>
		/// Close the serial port and set connection status to Disconnected.
		/// </summary>
		/// <exception cref="Exceptions.ConnectionException"/>
		public void Disconnect()
		{
			_nModbus.Disconnect();
		}
	}
}
