/*
 * Full device contract combining motion, position, output and disconnect notification with an ID.
 */
namespace Jaldalix.StepMotors.HardwareControllers
{
    public interface IController : IMotorController, IDisconnectable, IPositionController, IOutputController
    {
        byte DeviceId { get; }
        void SetUARTDelay(ushort value);
    }
}
