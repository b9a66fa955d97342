/*
 * Drives one motor toward sensor input in1 or in2 at the given speed and acceleration in the
 * chosen direction, and reports completion through the base relay.
 */
using Jaldalix.WireBender.Models.CommandParsers;

namespace Jaldalix.WireBender.Models.Commands
{
    public class MoveToSensorCommand : SensorCommand
    {
        public MoveToSensorCommand(StepMotor motor, ushort acceleration, ushort frequency, string input, Direction direction)
            : base(motor, acceleration, frequency, input, direction)
        {
        }

        public override void Prepare()
        {
            Motor.SetSpeedSettings(Frequency, Acceleration);
            if(Direction == Direction.Cw)
                Motor.SetCwDirection();
            else
                Motor.SetCcwDirection();
			
			// Subscribing again after Unsubscribe keeps a single handler attached across repeated
			// Prepare calls.
			Unsubscribe();
			Subscribe();
        }

        public override void Run()
        {
            // Any Input other than "in1" or "in2" starts no motion.
            switch (Input)
            {
                case "in1":
                    Motor.MoveToInput1();
                    break;

                case "in2":
                    Motor.MoveToInput2();
                    break;
            }
        }
    }
}
