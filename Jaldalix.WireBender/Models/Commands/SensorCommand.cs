/*
 * Shared base for moves that seek a sensor. It stores the motor, ramp, speed, the input to watch
 * and the direction of travel, and formats them for the program log, while subclasses supply
 * Prepare and Run.
 */
namespace Jaldalix.WireBender.Models.Commands
{
  public abstract class SensorCommand : MoveCommand
  {
    protected string Input;
    protected Direction Direction;

    public SensorCommand(StepMotor motor, ushort acceleration, ushort frequency, string input, Direction direction)
    {
      Motor = motor;
      Acceleration = acceleration;
      Frequency = frequency;
      Input = input;
      Direction = direction;
    }

    public override string ToString()
    {
      return string.Format("Двигатель [{0}], вход датчика {1}, скор. {2} шаг/с, уск. {3} шаг/с²",
                            Motor.ID, Input, Frequency, Acceleration);
    }
  }
}
