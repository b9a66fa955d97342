/*
 * Parsed move targets for each motor: a signed step count, or a sensor input with a direction.
 */
using Jaldalix.WireBender.Models.Commands;

namespace Jaldalix.WireBender.Models.CommandParsers
{
    public struct MoveNumberOfStepsData
    {
        public string Id;
        public int Movement;
    }

    public struct MoveToSensorData
    {
        public Direction Direction;
        public string Id;
        public string Input;
    }
}
