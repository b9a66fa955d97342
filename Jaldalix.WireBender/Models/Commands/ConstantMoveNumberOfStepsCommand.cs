/*
 * Moves one motor a fixed number of steps at a constant rate chosen so the move lasts the given
 * time. Prepare loads the speed, step count and direction into the motor and subscribes to its
 * completion; Run starts the move, with or without monitoring.
 */
using System;

namespace Jaldalix.WireBender.Models.Commands
{
    public class ConstantMoveNumberOfStepsCommand : MoveCommand
    {
        private readonly double _time;
        private readonly bool _monitoring;

        public ConstantMoveNumberOfStepsCommand(StepMotor motor, int steps, double time, bool monitoring = true)
        {
            Motor = motor;
            Steps = steps;
            _time = time;
            _monitoring = monitoring;
            // For example, 200 steps over 2.0 gives a rate of 100; the sign of Steps does not
            // change the rate.
            Frequency = (ushort)Math.Round(Math.Abs(Steps) / _time);
        }



        public override void Prepare()
        {
            Motor.SetSpeedSettings(Frequency, 0);
            Motor.SetNumberOfSteps((uint)Math.Abs(Steps));
            if(Steps>0)
                Motor.SetCwDirection();
            else
                Motor.SetCcwDirection();

            // Unsubscribe comes first so that repeated Prepare calls never attach the handler
            // twice.
            Unsubscribe();
            Subscribe();
        }

        public override void Run()
        {
            if(_monitoring)
                Motor.MoveNumberOfSteps();
            else
                Motor.MoveNumberOfStepsWithoutMonitoring();
        }

        public override string ToString()
        {
            return string.Format("Двигатель [{0}], {1} шагов, время {2} с, скор. {3} шаг/с", Motor.ID, Steps, _time, Frequency);
        }
    }
}
