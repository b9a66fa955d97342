/*
 * Degree- and RPM-based motor contract: CommandIsRun marks the start of a command, and
 * CommandIsDone marks its completion or stop.
 */
using System;

namespace Jaldalix.StepMotors.Motors
{
    public interface IMotor
    {
        void SetCwDirection();
        void SetCcwDirection();
        void Move(double degrees);
        void Move();
        void Stop();
        void SetSpeed(double speed);
        double MaxSpeed { get; }
        double DefaultSpeed { get; }

        event EventHandler CommandIsDone;
        event EventHandler CommandIsRun;
        event EventHandler DeviceNotFound;
    }
}
