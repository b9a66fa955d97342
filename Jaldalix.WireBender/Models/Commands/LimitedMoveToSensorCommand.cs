/*
 * Moves a motor toward a sensor input but limits the travel to a fixed number of steps. StepMotor
 * starts both a sensor monitor and a position monitor for the move. The first monitor to fire
 * stops all monitors before raising its event, so one outcome is reported: either the sensor was
 * reached or the steps ran out.
 */
using System;
using Jaldalix.OxLogger;

namespace Jaldalix.WireBender.Models.Commands
{
  public class LimitedMoveToSensorCommand : SensorCommand
  {
    private readonly uint _steps;

    public LimitedMoveToSensorCommand(StepMotor motor, ushort acceleration, ushort frequency, string input,
                                      Direction direction, uint steps)
      : base(motor, acceleration, frequency, input, direction)
    {
      _steps = steps;
    }

    public override void Prepare()
    {
      Motor.SetNumberOfSteps(_steps);
      Motor.SetSpeedSettings(Frequency, Acceleration, 0);

      if (Direction == Direction.Cw)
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

    /// <summary>
    /// Only "in1" and "in2" start a motion; any other input value leaves the motor idle.
    /// </summary>
    public override void Run()
    {
      switch (Input)
      {
        case "in1":
          Motor.MoveNumberOfStepsToIn1();
          break;
        case "in2":
          Motor.MoveNumberOfStepsToIn2();
          break;
      }
    }

    private void OnSensorIsActivated(object sender, EventArgs e)
    {
      Log.Write(string.Format("Двигатель [{0}] доехал до датчика", Motor.ID));
      OnCommandIsDone(sender, e);
      Unsubscribe();
    }

    /// <summary>
    /// Unlike the sensor handler, this one does not call OnCommandIsDone; it only logs and
    /// detaches.
    /// </summary>
    private void OnPositionIsSet(object sender, EventArgs e)
    {
      Log.Write(string.Format("Двигатель [{0}]: сенсор не найден. Пройдено максимальное количество шагов", Motor.ID));
      Unsubscribe();
    }

    protected override void Subscribe()
    {
      Motor.PositionIsSet += OnPositionIsSet;
      Motor.SensorIsActivated += OnSensorIsActivated;
    }

    protected override void Unsubscribe()
    {
      Motor.PositionIsSet -= OnPositionIsSet;
      Motor.SensorIsActivated -= OnSensorIsActivated;
    }
  }
}
