/*
 * Motion contract for one drive: frequency, acceleration, step-count and direction setters, the
 * Move variants that start motion, and reads of position and step input. StepMotor and
 * SensoryStepMotor drive the hardware only through it.
 */
namespace Jaldalix.StepMotors.HardwareControllers
{
    public interface IMotorController : IDisconnectable, IPositionController
    {
        void SetStartFrequency(ushort value);
        void SetEndFrequency(ushort value);
        void SetAcceleration(ushort value);
        void SetDecelerationSteps(ushort value);
        void SetFrequency(ushort value);
        void SetNumberOfSteps(uint numberOfSteps);
        bool GetStepInputState();
        int GetPosition();
        void SetCwDirection();
        void SetCcwDirection();
        void Move(); 
        void MoveNumberOfSteps();
        void MoveNumberOfStepsToStepInput();
        void MoveToStepInput();
        void Stop();
        void Reset();
        void SaveParameters();
    }
}
