/*
 * Puts a fixed "could not read" line in front of the caller's slave, register and type details.
 */
using System;

namespace ZenneLix.Exceptions
{
	public class RegisterReadingException : ApplicationException
	{
		public RegisterReadingException(string info)
			: base("Could not read value from register. \n" + info)
		{
		}
	}
}
