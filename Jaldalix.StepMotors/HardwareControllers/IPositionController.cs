/*
 * Reports how many steps of the current move remain; StepMotor treats zero as finished.
 */
namespace Jaldalix.StepMotors.HardwareControllers
{
    public interface IPositionController
    {
        uint GetRemainingSteps();
    }
}
