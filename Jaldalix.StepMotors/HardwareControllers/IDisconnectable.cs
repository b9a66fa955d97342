/*
 * Lets a controller report that its device stopped answering.
 */
using System;

namespace Jaldalix.StepMotors.HardwareControllers
{
    public interface IDisconnectable
    {
        event EventHandler DeviceNotFound;
    }
}
