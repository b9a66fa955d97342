/*
 * Wraps one motor controller: it writes speed, ramp, step-count and direction settings over the
 * bus, starts moves, and turns polling monitors into events. Settings written to the controller
 * are cached in fields and skipped when unchanged, so preparing the same command again sends
 * nothing new. Moves that end on their own start a monitor. When a monitor fires, its handler
 * stops all three monitors, raises PositionIsSet or SensorIsActivated, then CommandIsDone.
 */
using System;
using Jaldalix.OxLogger;
using Jaldalix.StepMotors.HardwareControllers;
using Jaldalix.StepMotors.Monitors;

namespace Jaldalix.WireBender.Models
{
  public class StepMotor
  {
    private Monitor _positionMonitor;
    private readonly OsmController _motorController;
    private readonly StepMotorSettings _settings;
    private Monitor _input1SensorMonitor;
    private Monitor _input2SensorMonitor;

    /// <summary>
    /// Last values written to the controller. They start at zero and NotSpecified, so a first
    /// request for zero is skipped, while the first direction call always writes.
    /// </summary>
    private ushort _frequency;
    private ushort _acceleration;
    private ushort _endFrequency;
    private uint _numberOfSteps;
    private ushort _startFrequency;
    private Direction _direction;
    private ushort _decelerationSteps;
    /// <summary>
    /// Controller position recorded as home; GetPosition reports steps relative to it.
    /// </summary>
    private int _homePosition;
    /// <summary>
    /// Forwarded to the controller, so subscribers attach directly to its event.
    /// </summary>
    public event EventHandler DeviceNotFound
    {
      add { _motorController.DeviceNotFound += value; }
      remove { _motorController.DeviceNotFound -= value; }
    }

    public event EventHandler PositionIsSet;
    public event EventHandler SensorIsActivated;
    public event EventHandler CommandIsDone;
    public event EventHandler CommandIsRun;

    public string ID { get; set; }
    public byte Address { get { return _motorController.Address; } }
    public ushort MaxFrequency { get { return _settings.MaxFrequency; } }
    public ushort DefaultFrequency { get { return _settings.DefaultFrequency; } }
    public ushort DefaultAcceleration { get { return _settings.Acceleration; } }
    public double StartFrequencyRatio { get { return _settings.StartFrequencyRatio; } }
    public double EndFrequencyRatio { get { return _settings.EndFrequencyRatio; } }

    public StepMotor(OsmController motorController, StepMotorSettings settings, string id)
    {
      _direction = Direction.NotSpecified;
      ID = id;
      _motorController = motorController;
      _settings = settings;
      SetUpMonitors();
    }

    public void Initialize()
    {
      // On a fresh object, SetDecelerationSteps(0) is skipped by the cache, and SetCwDirection
      // always writes because the direction starts unspecified. Home is taken after Stop, from the
      // position the controller then reports.
      _motorController.SetUARTDelay(4);
      SetDefaultSpeedSettings();
      SetDecelerationSteps(0);
      SetMicroStep(_settings.MicroStep);
      SetCwDirection();
      SetCurrent(_settings.Current);
      _motorController.SetCurrentEnable();
      _motorController.Stop();
      _homePosition = _motorController.GetPosition();
      Log.Write(string.Format("Двигатель [{0}] инициализирован", ID), this);
    }

    public void SetNumberOfSteps(uint value)
    {
      if (_numberOfSteps == value)
      {
        return;
      }
      _motorController.SetNumberOfSteps(value);
      _numberOfSteps = value;
    }

    public void SetCwDirection()
    {
      if (_direction == Direction.Cw)
      {
        return;
      }
      _motorController.SetCwDirection();
      _direction = Direction.Cw;
    }

    public void SetCcwDirection()
    {
      if (_direction == Direction.Ccw)
      {
        return;
      }
      _motorController.SetCcwDirection();
      _direction = Direction.Ccw;
    }

    public void SetMicroStep(byte value)
    {
      _motorController.SetMicroStep(value);
    }

    public void SetDefaultSpeedSettings()
    {
      SetSpeedSettings(_settings.DefaultFrequency, _settings.Acceleration, 0);
    }

    /// <summary>
    /// Zero acceleration or deceleration turns that ramp off. For example, with both ratios at 0.2,
    /// frequency 1000 and deceleration 1000, start and end frequency become 200 and deceleration
    /// steps become round((1000000 - 40000) / 2000) = 480. Without acceleration the start frequency
    /// keeps its last value, and without deceleration the end frequency equals the running
    /// frequency.
    /// </summary>
    public void SetSpeedSettings(ushort frequency, ushort acceleration = 0, ushort deceleration = 0)
    {
      if (acceleration != 0)
      {
        SetAcceleration(acceleration);
        var startFrequency = (ushort)Math.Round(_settings.StartFrequencyRatio * frequency);
        SetStartFrequency(startFrequency);
      }
      else
      {
        SetAcceleration(0);
      }

      if (deceleration != 0)
      {
        var endFrequency = (ushort)Math.Round(_settings.EndFrequencyRatio * frequency);
        SetEndFrequency(endFrequency);
        var decelerationSteps = CalculateDecelerationSteps(frequency, endFrequency, deceleration);
        SetDecelerationSteps(decelerationSteps);
      }
      else
      {
        SetDecelerationSteps(0);
        SetEndFrequency(frequency);
      }

      SetFrequency(frequency);
    }

    /// <summary>
    /// Raises CommandIsRun before the move, then starts the position monitor, which later raises
    /// PositionIsSet and CommandIsDone.
    /// </summary>
    public void MoveNumberOfSteps()
    {
      OnCommandIsRun(EventArgs.Empty);
      _motorController.MoveNumberOfSteps();
      _positionMonitor.Start();
    }

    /// <summary>
    /// Starts no monitor and raises no events, so nothing reports when this move ends.
    /// </summary>
    public void MoveNumberOfStepsWithoutMonitoring()
    {
      _motorController.MoveNumberOfSteps();
    }

    /// <summary>
    /// Continuous motion: monitors left from an earlier move are stopped and none are started, so
    /// no completion event follows.
    /// </summary>
    public void Move()
    {
      StopAllMonitors();
      OnCommandIsRun(EventArgs.Empty);
      _motorController.Move();
    }

    /// <summary>
    /// Only the sensor monitor starts, and CommandIsRun is not raised.
    /// </summary>
    public void MoveToInput1()
    {
      _motorController.MoveToInput1();
      _input1SensorMonitor.Start();
    }

    public void MoveToInput2()
    {
      _motorController.MoveToInput2();
      _input2SensorMonitor.Start();
    }

    /// <summary>
    /// Both the input monitor and the position monitor run. Whichever reports first stops the
    /// other, so the move ends either as a sensor hit or as a used-up step count.
    /// </summary>
    public void MoveNumberOfStepsToIn1()
    {
      _motorController.MoveNumberOfStepsToIn1();
      _input1SensorMonitor.Start();
      _positionMonitor.Start();
    }

    public void MoveNumberOfStepsToIn2()
    {
      _motorController.MoveNumberOfStepsToIn2();
      _input2SensorMonitor.Start();
      _positionMonitor.Start();
    }

    public void Stop()
    {
      StopAllMonitors();
      _motorController.Stop();
    }

    public void CurrentEnable()
    {
      _motorController.SetCurrentEnable();
    }

    public void CurrentDisable()
    {
      _motorController.SetCurrentDisable();
    }

    public void SetHome()
    {
      _homePosition = _motorController.GetPosition();
    }

    /// <summary>
    /// Example: home 1000 and controller position 1200 give -200.
    /// </summary>
    public int GetPosition()
    {
      return _homePosition - _motorController.GetPosition();
    }

    public void MoveToHome()
    {
      // A negative offset goes clockwise, and zero or positive goes counterclockwise. With -200
      // the motor is set clockwise for 200 steps, then moved with monitoring.
      var stepToGo = GetPosition();
      if (stepToGo < 0)
      {
        SetCwDirection();
      }
      else
      {
        SetCcwDirection();
      }
      SetNumberOfSteps((uint)Math.Abs(stepToGo));
      MoveNumberOfSteps();
    }

    private void SetUpMonitors()
    {
      // Each handler stops all monitors first, so one trigger raises its events once. It raises
      // the specific event before CommandIsDone, so command handlers see the cause before the
      // program moves on. Both sensor monitors raise the same SensorIsActivated, so subscribers
      // cannot tell which input fired.
      _positionMonitor = new Monitor(GetPositionIsSet, 500);
      _positionMonitor.TurnedOn += (sender, eventArgs) =>
                           {
                             StopAllMonitors();
                             OnPositionIsSet(EventArgs.Empty);
                             OnCommandIsDone(EventArgs.Empty);
                           };

      _input1SensorMonitor = new Monitor(_motorController.GetInput1State, 500);
      _input1SensorMonitor.TurnedOn += (sender, eventArgs) =>
                            {
                              StopAllMonitors();
                              OnSensorIsActivated(EventArgs.Empty);
                              OnCommandIsDone(EventArgs.Empty);
                            };
      _input2SensorMonitor = new Monitor(_motorController.GetInput2State, 500);
      _input2SensorMonitor.TurnedOn += (sender, eventArgs) =>
      {
        StopAllMonitors();
        OnSensorIsActivated(EventArgs.Empty);
        OnCommandIsDone(EventArgs.Empty);
      };
    }

    private ushort CalculateDecelerationSteps(ushort frequency, ushort endFrequency, ushort deceleration)
    {
      return (ushort)Math.Round((Math.Pow(frequency, 2) - Math.Pow(endFrequency, 2)) / (2 * deceleration));
    }

    private void SetDecelerationSteps(ushort value)
    {
      if (_decelerationSteps == value)
      {
        return;
      }
      _motorController.SetDecelerationSteps(value);
      _decelerationSteps = value;
    }

    private void SetCurrent(ushort value)
    {
      _motorController.SetCurrent(value);
    }

    private bool GetPositionIsSet()
    {
      return _motorController.GetRemainingSteps() == 0;
    }

    private void SetStartFrequency(ushort value)
    {
      if (_startFrequency == value)
      {
        return;
      }
      _motorController.SetStartFrequency(value);
      _startFrequency = value;
    }

    private void SetFrequency(ushort value)
    {
      if (_frequency == value)
      {
        return;
      }
      _motorController.SetFrequency(value);
      _frequency = value;
    }

    private void SetEndFrequency(ushort value)
    {
      if (_endFrequency == value)
      {
        return;
      }
      _motorController.SetEndFrequency(value);
      _endFrequency = value;
    }

    private void SetAcceleration(ushort value)
    {
      if (_acceleration == value)
      {
        return;
      }
      _motorController.SetAcceleration(value);
      _acceleration = value;
    }

    private void StopAllMonitors()
    {
      _positionMonitor.Stop();
      _input1SensorMonitor.Stop();
      _input2SensorMonitor.Stop();
    }
    
    private void OnCommandIsDone(EventArgs e)
    {
      EventHandler handler = CommandIsDone;
      if (handler != null) handler(this, e);
    }

    private void OnCommandIsRun(EventArgs e)
    {
      EventHandler handler = CommandIsRun;
      if (handler != null) handler(this, e);
    }

    private void OnPositionIsSet(EventArgs e)
    {
      EventHandler handler = PositionIsSet;
      if (handler != null) handler(this, e);
    }

    private void OnSensorIsActivated(EventArgs e)
    {
      EventHandler handler = SensorIsActivated;
      if (handler != null) handler(this, e);
    }
  }
}
