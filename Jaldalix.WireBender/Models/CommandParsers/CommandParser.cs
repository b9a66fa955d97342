/*
 * Base for line parsers: each subclass finds its tokens in a program line, cuts them out through
 * the ref parameter so the caller keeps only the rest, and builds commands through the shared
 * CommandFactory.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Jaldalix.WireBender.Models.Commands;

namespace Jaldalix.WireBender.Models.CommandParsers
{
    internal abstract class CommandParser
    {
        protected readonly CommandFactory CommandFactory;

        protected CommandParser(CommandFactory commandFactory)
        {
            CommandFactory = commandFactory;
        }

        public abstract ICommand Parse(ref string line);

        protected int ParseNumber(string codeLine)
        {
            return Convert.ToInt32(Regex.Match(codeLine, "[-]?[\\d]+").Value);
        }

        protected double ParseFixedPointNumber(string codeLine)
        {
            // Accepts a comma or a point, so "tm:1,5" becomes "1.5" and parses with the invariant
            // culture to 1.5.
            return Convert.ToDouble(Regex.Replace(Regex.Match(codeLine, "[\\d]+[,|.]?[\\d]*").Value, ",", "."),
                                    CultureInfo.InvariantCulture);
        }

        protected static void RemoveRegExpMatch(ref string codeLine, string regExp)
        {
            codeLine = Regex.Replace(codeLine, regExp, string.Empty);
        }

    }
}
