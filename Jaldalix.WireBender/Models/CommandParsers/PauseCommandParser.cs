/*
 * Recognises a "ps:N" pause token, removes it from the line and builds a pause command from N. It
 * returns null when the line has no such token, leaving the line unchanged.
 */
using System.Text.RegularExpressions;
using Jaldalix.WireBender.Models.Commands;

namespace Jaldalix.WireBender.Models.CommandParsers
{
    internal class PauseCommandParser : CommandParser
    {
        public PauseCommandParser(CommandFactory commandFactory) : base(commandFactory)
        {
        }

        public override ICommand Parse(ref string line)
        {
            Match m = Regex.Match(line, "ps:[\\d]+");
            if (m.Value == string.Empty)
                return null;
            RemoveRegExpMatch(ref line, "ps:[\\d]+");
            var time = ParseNumber(m.Value);
            return CommandFactory.CreatePauseCommand(time);
        }
    }
}
