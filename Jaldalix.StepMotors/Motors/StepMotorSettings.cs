/*
 * Settings copied into StepMotor when it is built; later changes to this object do not reach an
 * existing motor.
 */
using System;

namespace Jaldalix.StepMotors.Motors
{
    public class StepMotorSettings
    {
        public string MotorModelName { get; set; }
        public UInt16 StartFrequency { get; set; }
        public UInt16 EndFrequency { get; set; }
        public UInt16 DefaultFrequency { get; set; }
        public UInt16 Acceleration { get; set; }
        public UInt16 MaxDecelerationSteps { get; set; }
        public UInt16 MaxFrequency { get; set; }
        public UInt32 StepsPerRevolution { get; set; }
    }
}
