/*
 * Rebuilds the controller list on demand. It closes and forgets the Modbus connections it made
 * before, scans for devices, wraps each hit in a connected OsmController, then swaps in the new
 * list and raises ControllersListUpdated. Connections are cached per port name, so controllers
 * found at several addresses on one port share one ModbusCommands instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaldalix.StepMotors.HardwareControllers;
using Jaldalix.OxLogger;
using OsmStepMotorController;

namespace Jaldalix.StepMotors.Factories
{
    public class OsmControllerBuilder : IControllerBuilder
    {
        public event EventHandler ControllersListUpdated;

        private readonly Dictionary<string, ModbusCommands> _modbusCommandsDictionary;

        private List<IController> _controllers;

        public OsmControllerBuilder()
        {
            _modbusCommandsDictionary = new Dictionary<string, ModbusCommands>();
            _controllers = new List<IController>();
        }

        /// <summary>
        /// Returns the live list, not a copy. FindDevices replaces it with a new list rather than
        /// editing it, so a list a caller already holds keeps the old controllers.
        /// </summary>
        public List<IController> GetControllers()
        {
            return _controllers;
        }

        public void FindDevices()
        {
            foreach (var item in _modbusCommandsDictionary)
            {
                item.Value.Disconnect();
            }

            _modbusCommandsDictionary.Clear();

            var newControllers = new List<IController>();

            var modbusDevicesSearcher = new ModbusDevicesSearcher();
            var deviceList = modbusDevicesSearcher.FindDevices();

            if (deviceList.Count != 0)
            {
                newControllers.AddRange(deviceList.Select(deviceInfo => CreateConnectedController(deviceInfo.PortName, deviceInfo.Address)));
            }

            // Assigned only after every controller has connected, so an exception from Connect
            // leaves the old list in place and raises no event. The event is raised even when the
            // new list is empty.
            _controllers = newControllers;

            OnControllersListUpdated(EventArgs.Empty);
        }

        private IController CreateConnectedController(string portName, byte address)
        {
            Log.Write(string.Format("Create OsmController. Port: {0} Address: {1}", portName, address), this);
            var controller = new OsmController(CreateModbusCommands(portName), address);
            // Only the first controller on a port opens and configures the shared connection;
            // later ones find it already connected.
            controller.Connect();
            return controller;
        }

        private ModbusCommands CreateModbusCommands(string portName)
        {
            if (_modbusCommandsDictionary.ContainsKey(portName))
            {
                return _modbusCommandsDictionary[portName];
            }
            var modbusCommands = new ModbusCommands(portName);
            _modbusCommandsDictionary.Add(portName, modbusCommands);
            return modbusCommands;
        }

        private void OnControllersListUpdated(EventArgs e)
        {
            EventHandler handler = ControllersListUpdated;
            if (handler != null) handler(this, e);
        }
    }
}
