/*
 * Switches a single output on or off on a controller.
 */
namespace Jaldalix.StepMotors.HardwareControllers
{
    public interface IOutputController : IDisconnectable
    {
        void SetOutputOn();
        void SetOutputOff();
    }
}
