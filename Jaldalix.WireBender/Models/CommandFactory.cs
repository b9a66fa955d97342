/*
 * Turns parsed command data into runnable ICommand objects and looks up each motor by its ID
 * through the repository. Single-motor moves, sensor searches and pauses each map to one command
 * class. Multi-motor moves put one per-motor command for each data entry into a MultiCommand that
 * shares the same time. Every motor lookup goes through GetStepMotor, so building a command for a
 * motor that is not in the connected list throws ConnectionException, which the parser reports
 * with the line number.
 */
using System.Collections.Generic;
using Jaldalix.WireBender.Models.CommandParsers;
using Jaldalix.WireBender.Models.Commands;

namespace Jaldalix.WireBender.Models
{
  public class CommandFactory
  {
    private readonly StepMotorRepository _stepMotorRepository;
    public CommandFactory(StepMotorRepository stepMotorRepository)
    {
      _stepMotorRepository = stepMotorRepository;
    }

    public ICommand CreateConstantMoveCommand(MoveNumberOfStepsData data, double time)
    {
      return new ConstantMoveNumberOfStepsCommand(
        _stepMotorRepository.GetStepMotor(data.Id), data.Movement, time, true);
    }

    public ICommand CreateMultiMotorMoveCommand(List<MoveNumberOfStepsData> datas, double time)
    {
      // Each child gets the same time value as the group. Children are built with false, where the
      // single-motor factory method passes true.
      var command = new MultiCommand(time);
      foreach (var data in datas)
      {
        var stepMotorCommand = new ConstantMoveNumberOfStepsCommand(
          _stepMotorRepository.GetStepMotor(data.Id), data.Movement, time, false);
        command.AddCommand(stepMotorCommand);
      }
      return command;
    }

    public ICommand CreateMultiMotorMoveCommand(List<MoveNumberOfStepsData> datas, double time, ushort acceleration,ushort deceleration)
    {
      var command = new MultiCommand(time);
      foreach (var data in datas)
      {
        // Each child goes through the time-based constructor, which works out its own frequency
        // from its step count and the shared ramp values.
        var stepMotorCommand = new AcceleratedMoveNumberOfStepsCommand(
          _stepMotorRepository.GetStepMotor(data.Id), data.Movement, time, acceleration, deceleration);
        command.AddCommand(stepMotorCommand);
      }
      return command;
    }

    public ICommand CreateAcceleratedMoveCommand(MoveNumberOfStepsData data, ushort frequency,
                                                        ushort acceleration, ushort deceleration)
    {
      return new AcceleratedMoveNumberOfStepsCommand(_stepMotorRepository.GetStepMotor(data.Id), data.Movement,
                                                     frequency, acceleration, deceleration);
    }

    public ICommand CreateMoveToSensorCommand(MoveToSensorData data, ushort frequency, ushort acceleration)
    {
      return new MoveToSensorCommand(_stepMotorRepository.GetStepMotor(data.Id), acceleration, frequency,
                                              data.Input, data.Direction);
    }

    public ICommand CreateMoveToSensorCommand(MoveToSensorData data, ushort frequency, ushort acceleration, uint steps)
    {
      return new LimitedMoveToSensorCommand(_stepMotorRepository.GetStepMotor(data.Id), acceleration, frequency,
                                              data.Input, data.Direction, steps);
    }

    public ICommand CreatePauseCommand(int time)
    {
      return new PauseCommand(time);
    }
  }
}
