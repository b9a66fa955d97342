/*
 * Exception for program text that can't be parsed, which can carry the offending characters; its
 * ToString returns only the message, with those characters after a colon when they are set.
 */
using System;

namespace Jaldalix.WireBender.Exceptions
{
    class SyntaxException : ApplicationException
    {
        public string UnrecognizableCharacters { get; set; }

        public SyntaxException(string message = "Syntax error", string unrecognizableCharacters = null) : base(message)
        {
            UnrecognizableCharacters = unrecognizableCharacters;
        }

        public override string ToString()
        {
            // A null value leaves off the suffix, but an empty string still gives "message:".
            if (UnrecognizableCharacters != null)
            {
                return string.Format("{0}:{1}", Message, UnrecognizableCharacters);
            }
            else
            {
                return Message;
            }
        }
    }
}
