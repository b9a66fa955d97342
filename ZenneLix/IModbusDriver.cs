namespace ZenneLix
{
	/// <summary>
	/// Contract that ModbusDriver implements; being internal, code outside the library uses
	/// ModbusDriver directly.
	/// </summary>
	internal interface IModbusDriver
	{
		/// <summary>
		/// Read and write access; writes always go to holding registers.
		/// </summary>
		Register HoldingRegister { get; }

		/// <summary>
		/// Read access only in practice, although the inherited write methods still target holding
		/// registers.
		/// </summary>
		Register InputRegister { get; }

		/// <summary>
		/// Serial port identifier. Example: COM1, COM2 ...
		/// </summary>
		string PortName { set; }

		/// <summary>
		/// The serial port baud rate is configured with this property. The default value, 57600, is the standard baud rate used by most Modbus networks. 
		/// </summary>
		int BaudRate { get; set; }

		/// <summary>
		///	Time to wait for a response when sending data. If the timeout time is reached and no data has been received an exception is thrown on the read request.
		/// </summary>
		int TimeOut { get; set; }

		/// <summary>
		/// Reflects only the recorded Connect or Disconnect status.
		/// </summary>
		bool IsConnected { get; }

		/// <summary>
		/// Number of times to retry sending/receiving data after a failure.
		/// </summary>
		int Retries { get; set; }

		/// <summary>
		/// Number of milliseconds to wait to retry. 
		/// </summary>
		int WaitToRetry { get; set; }

		/// <summary>
		/// Open the serial port with current settings and set connection status to Connected.
		/// </summary>
		/// <exception cref="Exceptions.ConnectionException"/>
		void Connect();

		/// <summary>
		/// Close the serial port and set connection status to Disconnected.
		/// </summary>
		/// <exception cref="Exceptions.ConnectionException"/>
		void Disconnect();
	}
}
