/*
 * Contract for handing out one output controller and signalling when that choice may have changed.
 */
using System;
using Jaldalix.StepMotors.HardwareControllers;

namespace Jaldalix.StepMotors.Factories
{
    public interface IOutputControllerFactory
    {
        IOutputController GetOutputController();
        event EventHandler OutputControllerUpdated;
    }
}
