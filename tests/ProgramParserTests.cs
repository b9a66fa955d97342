/*
 * Tests of the parser on text alone. Its ModbusCommands is never connected, so pauses parse while
 * any motor command fails as not connected.
 */
using System;
using System.Linq;
using Jaldalix.OxLogger;
using Jaldalix.OxSettingsManager;
using Jaldalix.WireBender.Exceptions;
using Jaldalix.WireBender.Models;
using OsmStepMotorController;
using Xunit;

namespace WireBender.Tests
{
    public class ProgramParserTests
    {
        private static ProgramParser CreateParser()
        {
            var settings = new SettingsManager<DeviceSettings>("DevicesConfiguration", "WireBenderDevicesConfiguration");
            var repository = new StepMotorRepository(new ModbusCommands("COM1"), settings);
            return new ProgramParser(new CommandFactory(repository), new Preprocessor());
        }

        [Fact]
        public void PausesCommentsAndDefinesParse()
        {
            // #1 and #10 must be told apart, and the ps:7 after // on the #2 line is a comment. So
            // only three pauses come out: 2, 1 and 3 seconds.
            var commands = CreateParser().ParseCode(string.Join(Environment.NewLine,
                "// pauses", "#1=2", "#10=3", "", "ps:#1", "ps:1 // one second", "#2=5 // ps:7", "ps:#10"));

            Assert.Equal(new[] { "Пауза 2 с", "Пауза 1 с", "Пауза 3 с" }, commands.Select(c => c.ToString()));
        }

        [Fact]
        public void UnknownTextAndAMotorNotConnectedStopTheParseAndAreLogged()
        {
            var parser = CreateParser();

            // The error carries the unparsed text and is logged with its line number, 2.
            var syntax = Assert.Throws<SyntaxException>(() => parser.ParseCode("ps:1" + Environment.NewLine + "ps:2 xyz"));
            Assert.Equal("xyz", syntax.UnrecognizableCharacters.Trim());
            Assert.EndsWith("Ошибка в строке 2: Нераспознанные символы", Log.LastMessages.Last());

            var connection = Assert.Throws<ConnectionException>(() => parser.ParseCode("a:200 tm:1"));
            Assert.Equal("a", connection.DeviceId);
            Assert.EndsWith("Ошибка в строке 1: двигатель [a] не подключен", Log.LastMessages.Last());
        }
    }
}
