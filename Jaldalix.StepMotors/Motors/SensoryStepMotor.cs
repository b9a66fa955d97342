/*
 * Adds homing to StepMotor. MoveToNullPosition starts a bounded move toward the step input, plus a
 * monitor that raises CommandIsDone once the step-input state reads true.
 */
using Jaldalix.StepMotors.HardwareControllers;
using Jaldalix.StepMotors.Monitors;

namespace Jaldalix.StepMotors.Motors
{
    internal abstract class SensoryStepMotor : StepMotor
    {
        private readonly Monitor _sensorMonitor;

        protected SensoryStepMotor(IMotorController motorController, StepMotorSettings stepMotorSettings)
            : base(motorController, stepMotorSettings)
        {
            _sensorMonitor = new Monitor(motorController.GetStepInputState);
            // This comes from the monitor's timer thread, and the base class drops it once the
            // device has been reported missing.
            _sensorMonitor.TurnedOn += (sender, args) => OnCommandIsDone(System.EventArgs.Empty);
        }

        public void MoveToNullPosition()
        {
            MotorController.SetNumberOfSteps(100000);
            
            MotorController.MoveNumberOfStepsToStepInput();
            _sensorMonitor.Start();
        }

        public override void Stop()
        {
            _sensorMonitor.Stop();
            base.Stop();
        }
    }
}
