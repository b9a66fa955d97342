/*
 * Turns one program line into a move command. Motor tokens such as "a:200" are read first. One
 * motor gives a timed constant move or a speed-based accelerated move, and several motors give a
 * timed synchronous move. Tokens such as "a:-in1" give a move until a sensor input. Each
 * recognised token is cut from the line through the ref parameter, and null comes back when no
 * motor token is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Jaldalix.WireBender.Exceptions;
using Jaldalix.WireBender.Models.Commands;

namespace Jaldalix.WireBender.Models.CommandParsers
{
    internal class MoveCommandParser : CommandParser
    {
        public MoveCommandParser(CommandFactory commandFactory) : base(commandFactory)
        {
        }

        public override ICommand Parse(ref string line)
        {
            // This runs first and removes all step tokens, so the sensor branch below is reached
            // only when none were found.
            var movingDatas = ParseMoveNumberOfSteps(ref line);

            if (movingDatas.Count == 1)
            {
                // A time token takes priority over speed: "a:200 tm:2" becomes a constant move of
                // 200 steps in 2.0, and any sd, ac or dc tokens stay in the line unparsed.
                var timeToMove = ParseTime(ref line);
                if (timeToMove.HasValue)
                {
                    return CommandFactory.CreateConstantMoveCommand(movingDatas[0], timeToMove.Value);
                }
                else
                {
                    var speed = ParseSpeed(ref line);
                    var acceleration = ParseAcceleration(ref line);
                    var deceleration = ParseDeceleration(ref line);
                    if (speed != null)
                    {
                        // Acceleration and deceleration default to 0 when absent; only speed is
                        // required here.
                        if (acceleration == null) acceleration = 0;
                        if (deceleration == null) deceleration = 0;
                        return CommandFactory.CreateAcceleratedMoveCommand(movingDatas[0], speed.Value, acceleration.Value,
                                                                     deceleration.Value);
                    }
                    else
                        throw new SyntaxException("Неверный формат команды MOVE NUMBER OF STEP");
                }
            }
            if (movingDatas.Count > 1)
            {
                // All three are parsed up front, so their tokens are removed whichever branch
                // runs.
                var timeToMove = ParseTime(ref line);
                var acceleration = ParseAcceleration(ref line);
                var deceleration = ParseDeceleration(ref line);
                if (timeToMove != null)
                {
                    // For example, "a:100 b:-50 tm:3 ac:10" gives two motors, time 3, acceleration
                    // 10 and deceleration 0; with neither ac nor dc present, the overload without
                    // ramp values is used.
                    if (acceleration != null || deceleration != null)
                    {
                        if (acceleration == null) acceleration = 0;
                        if (deceleration == null) deceleration = 0;
                        return CommandFactory.CreateMultiMotorMoveCommand(movingDatas, timeToMove.Value, acceleration.Value, deceleration.Value);
                    }
                    else
                    {
                        return CommandFactory.CreateMultiMotorMoveCommand(movingDatas, timeToMove.Value);
                    }
                }
                else
                    throw new SyntaxException("Неверный формат команды MOVE MULTI MOTOR NUMBER OF STEP");
            }

            // This only sees what is left after the step tokens were removed; a sensor token never
            // matches the step pattern, because "in" is not a digit.
            var movingToSensorData = ParseMoveToSensor(ref line);
            if (movingToSensorData.Any())
            {
                var acceleration = ParseAcceleration(ref line);
                var speed = ParseSpeed(ref line);
                var maxSteps = ParseMovementLimit(ref line);
                // Speed and acceleration are required and the "<N" limit is optional, so "a:-in2
                // ac:5 sd:300 <1000" moves counterclockwise toward in2 with a cap of 1000 steps;
                // only the first sensor token is used.
                if (acceleration != null && speed != null)
                {
                    if (maxSteps != null)
                    {
                        return CommandFactory.CreateMoveToSensorCommand(movingToSensorData[0], speed.Value, acceleration.Value, maxSteps.Value);
                    }
                    else
                    {
                        return CommandFactory.CreateMoveToSensorCommand(movingToSensorData[0], speed.Value, acceleration.Value);
                    }
                }
                else
                    throw new SyntaxException("Неверный формат команды MOVE TO SENSOR");
            }
            return null;
        }

        private double? ParseTime(ref string line)
        {
            // Accepts a comma or a point as the separator, so "tm:1,5" parses to 1.5.
            var matchTime = Regex.Match(line, "tm:[\\d]+[,|.]?[\\d]*");
            if (matchTime.Success)
            {
                RemoveRegExpMatch(ref line, "tm:[\\d]+[,|.]?[\\d]*");
                return ParseFixedPointNumber(matchTime.Value);
            }
            else
                return null;
        }

        private ushort? ParseAcceleration(ref string line)
        {
            // Only unsigned digits match, so "ac:-5" is not recognised.
            var matchAcceleration = Regex.Match(line, "ac:[\\d]+");
            if (matchAcceleration.Success)
            {
                RemoveRegExpMatch(ref line, "ac:[\\d]+");
                return (ushort) ParseNumber(matchAcceleration.Value);
            }
            else
                return null;
        }
        private ushort? ParseDeceleration(ref string line)
        {
            var matchDeceleration = Regex.Match(line, "dc:[\\d]+");
            if (matchDeceleration.Success)
            {
                RemoveRegExpMatch(ref line, "dc:[\\d]+");
                return (ushort)ParseNumber(matchDeceleration.Value);
            }
            else
                return null;
        }

        private ushort? ParseSpeed(ref string line)
        {
            var matchSpeed = Regex.Match(line, "sd:[\\d]+");
            if (matchSpeed.Success)
            {
                RemoveRegExpMatch(ref line, "sd:[\\d]+");
                return (ushort)ParseNumber(matchSpeed.Value);
            }
            else
                return null;
        }

        private uint? ParseMovementLimit(ref string line)
        {
            // The limit token is "<" followed by digits; for example, "<1000" gives 1000.
            var matchMovementLimit = Regex.Match(line, "([<][\\d]+)");
            if (matchMovementLimit.Success)
            {
                RemoveRegExpMatch(ref line, "([<][\\d]+)");
                return (uint)ParseNumber(matchMovementLimit.Value);
            }
            else
                return null;
        }

        private List<MoveNumberOfStepsData> ParseMoveNumberOfSteps(ref string line)
        {
            // The (^| ) prefix requires a single letter at the start of the line or after a space,
            // so the tail of "tm:2" or "sd:300" is not taken for motor "m" or "d".
            MatchCollection motorMatchCollection = Regex.Matches(line, "(^| )[a-z][:][-]?[\\d]+");
            RemoveRegExpMatch(ref line, "(^| )[a-z][:][-]?[\\d]+");
            return (from Match movingDataMatch in motorMatchCollection
                    select new MoveNumberOfStepsData()
                           {
                                // Id is the motor letter, the first lowercase letter in the token.
                                Id = Regex.Match(movingDataMatch.Value, "[a-z]").Value,
                                Movement = ParseNumber(movingDataMatch.Value)
                           }).ToList();
        }

        private List<MoveToSensorData> ParseMoveToSensor(ref string line)
        {
            MatchCollection motorMatchCollection = Regex.Matches(line, "(^| )[a-z][:][-]?(in1|in2)");
            RemoveRegExpMatch(ref line, "(^| )[a-z][:][-]?(in1|in2)");
            return (from Match movingDataMatch in motorMatchCollection
                    select new MoveToSensorData()
                           {
                                // A minus sign before the input name means counterclockwise;
                                // otherwise the direction is clockwise.
                                Direction = movingDataMatch.Value.Contains("-") ? Direction.Ccw : Direction.Cw,
                                Id = Regex.Match(movingDataMatch.Value, "[a-z]").Value,
                                Input = Regex.Match(movingDataMatch.Value, "(in1|in2)").Value
                           }).ToList();
        }
    }
}
