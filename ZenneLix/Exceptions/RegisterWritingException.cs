/*
 * Puts a fixed "could not write" line in front of the caller's value, slave, register and type
 * details.
 */
namespace ZenneLix.Exceptions
{
	public class RegisterWritingException : System.ApplicationException
	{
		public RegisterWritingException(string info)
			: base("Could not write value to register. \n" + info)
		{
		}
	}
}
