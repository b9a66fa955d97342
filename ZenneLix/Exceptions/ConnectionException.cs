/*
 * Passes the given message unchanged to ApplicationException; raised when the serial port cannot
 * connect or disconnect.
 */
using System;

namespace ZenneLix.Exceptions
{
	public class ConnectionException : ApplicationException
	{
		public ConnectionException(string message) : base(message)
		{

		}

	}
}
