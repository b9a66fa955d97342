/*
 * Holds the bus connection and the list of motors that initialized successfully.
 * FindConnectedMotors builds a StepMotor for every configured device ID and keeps only those whose
 * Initialize succeeded. GetStepMotor then hands those motors out by ID to the command factory.
 */
using System;
using System.Collections.Generic;
using Jaldalix.OxLogger;
using Jaldalix.OxSettingsManager;
using Jaldalix.StepMotors.HardwareControllers;
using Jaldalix.WireBender.Exceptions;
using OsmStepMotorController;

namespace Jaldalix.WireBender.Models
{
  public class StepMotorRepository
  {
    private readonly List<StepMotor> _connectedMotors;
    private readonly ModbusCommands _modbusCommands;
    private readonly SettingsManager<DeviceSettings> _deviceSettingsManager;

    public List<StepMotor> ConnectedMotors { get { return _connectedMotors; } }

    public StepMotorRepository(ModbusCommands modbusCommands, SettingsManager<DeviceSettings> deviceSettingsManager)
    {
      _modbusCommands = modbusCommands;
      _deviceSettingsManager = deviceSettingsManager;
      _connectedMotors = new List<StepMotor>();
    }

    public void Connect(string portName)
    {
      // A second Connect while connected is ignored, so a different port name has no effect until
      // Disconnect.
      if (_modbusCommands.IsConnected)
      {
        return;
      }

      _modbusCommands.PortName = portName;
      _modbusCommands.Connect();
      // The timeout and retry values are applied after the port opens.
      _modbusCommands.TimeOut = 200;
      _modbusCommands.Retries = 3;
      _modbusCommands.WaitToRetry = 50;
    }

    public void Disconnect()
    {
      ConnectedMotors.Clear();
      _modbusCommands.Disconnect();
    }

    public void FindConnectedMotors()
    {
      ConnectedMotors.Clear();

      foreach (var configurationName in _deviceSettingsManager.AvailableIds)
      {
        // Any failure, whether from reading settings or from initialization, just leaves that
        // motor out. Only initialization failures are logged, by CreateStepMotor.
        try
        {
          var stepMotor = CreateStepMotor(configurationName);
          ConnectedMotors.Add(stepMotor);
        }
        catch (Exception)
        {
        }
      }
    }

    public StepMotor GetStepMotor(string id)
    {
      // The first motor with a matching ID wins. A miss throws ConnectionException carrying the
      // ID, which ProgramParser logs with the line number.
      foreach (var motor in ConnectedMotors)
      {
        if (motor.ID == id)
        {
          return motor;
        }
      }

      throw new ConnectionException(string.Format("Device {0} not connected", id), id);
    }

    private StepMotor CreateStepMotor(string id)
    {
      var settings = _deviceSettingsManager.GetSettings(id);
      var motorController = new OsmController(_modbusCommands, settings.Address)
                            {
                              EventWithoutExceptionEnabled = false,
                              PauseAfterCommand = 10,
                              PauseAfterCommandEnabled = true
                            };

      var stepMotor = new StepMotor(motorController, settings.MotorSettings, id);

      Log.Write(string.Format("Инициализация двигателя [{0}]...", id));
      try
      {
        stepMotor.Initialize();
      }
      catch (Exception)
      {
        Log.Write(string.Format("Невозможно инициализировать двигатель [{0}] - нет связи c контроллером", id));
        throw;
      }

      return stepMotor;
    }
  }
}
