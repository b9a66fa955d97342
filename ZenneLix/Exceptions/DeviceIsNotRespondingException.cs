namespace ZenneLix.Exceptions
{
	/// <summary>
	/// Thrown when the device sends no reply within the timeout; the message lists things to check.
	/// </summary>
	public class DeviceIsNotRespondingException : System.ApplicationException
	{
		private const string DeviceIsNotRespondingMessage =
			"\nThe device is not responding. Please check: \n" +
			" 0. Device slave address. \n" +
			" 1. The chosen serial port. \n" +
			" 2. The connection of device to the serial port. \n" +
			" 3. Is the device turned on.";
		private const string TimeOutMessage = "\nCancel by timeOut. TimeOut value: ";

		/// <summary>
		/// Exception excepts the actions causing this exception.
		/// </summary>
		public DeviceIsNotRespondingException(): base(DeviceIsNotRespondingMessage)
		{
		}

		/// <summary>
		/// Exception excepts the actions causing this exception.
		/// </summary>
		public DeviceIsNotRespondingException(int timeOut) :
			base(string.Format("{0}{1} ms.{2}", TimeOutMessage, timeOut, DeviceIsNotRespondingMessage))
		{
		}
	}
}
