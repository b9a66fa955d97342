/*
 * Describes one motor move of a signed number of steps with optional acceleration and deceleration
 * ramps. The speed is either a given frequency or one derived from a target time. Prepare writes
 * speed, step count and direction to the motor and refreshes the subscriptions, then Run starts
 * the move, and the position monitor started by StepMotor.MoveNumberOfSteps reports when no steps
 * remain.
 */
using System;
using Jaldalix.OxLogger;
using Jaldalix.StepMotors.Motors;

namespace Jaldalix.WireBender.Models.Commands
{
  public class AcceleratedMoveNumberOfStepsCommand : MoveCommand
  {
    private readonly ushort _deceleration;

    public AcceleratedMoveNumberOfStepsCommand(StepMotor motor, int steps, ushort frequency,
                                               ushort acceleration, ushort deceleration)
    {
      // Zero is allowed and means no ramp, because StepMotor.SetSpeedSettings treats 0 as turning
      // that ramp off. Any other value below 500 is rejected, and this check runs before a
      // time-based frequency is computed.
      if ((acceleration < 500) && (acceleration != 0))
      {
        Log.Write("Ускорение должно быть больше 500 ш/с²");
        throw new ArgumentException("Acceleration < 500");
      }

      if ((deceleration < 500) && (deceleration != 0))
      {
        Log.Write("Замедление должно быть больше 500 ш/с²");
        throw new ArgumentException("Deceleration < 500");
      }

      Motor = motor;
      Steps = steps;
      Acceleration = acceleration;
      Frequency = frequency;
      _deceleration = deceleration;
    }

    public AcceleratedMoveNumberOfStepsCommand(StepMotor motor, int steps, double time,
                                               ushort acceleration, ushort deceleration)
      : this(motor, steps, (ushort)0, acceleration, deceleration)
    {
      Frequency = StepMotorUnitConverter.CalculateFrequency(motor.StartFrequencyRatio, motor.EndFrequencyRatio,
                                                            steps, time, acceleration, deceleration);
    }

    public override void Prepare()
    {
      Motor.SetSpeedSettings(Frequency, Acceleration, _deceleration);
      Motor.SetNumberOfSteps((uint)Math.Abs(Steps));
      // The sign picks the direction and only the magnitude goes to the controller: 300 becomes
      // 300 steps clockwise, while -300 becomes 300 steps counterclockwise and 0 becomes zero
      // steps counterclockwise.
      if (Steps > 0)
      {
        Motor.SetCwDirection();
      }
      else
      {
        Motor.SetCcwDirection();
      }

      Unsubscribe();
      Subscribe();
    }

    public override void Run()
    {
      Motor.MoveNumberOfSteps();
    }

    public override string ToString()
    {
      return string.Format("Двигатель [{0}], {1} шагов, скор. {2} шаг/с, уск. {3} шаг/с², замедл. {4} шаг/с²",
                           Motor.ID, Steps, Frequency, Acceleration, _deceleration);
    }
  }
}
