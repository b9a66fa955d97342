/*
 * Contract for discovering hardware controllers, returning the current list and announcing when
 * that list is replaced.
 */
using System;
using System.Collections.Generic;
using Jaldalix.StepMotors.HardwareControllers;

namespace Jaldalix.StepMotors.Factories
{
    public interface IControllerBuilder
    {
        List<IController> GetControllers();
        event EventHandler ControllersListUpdated;
        void FindDevices();
    }
}
