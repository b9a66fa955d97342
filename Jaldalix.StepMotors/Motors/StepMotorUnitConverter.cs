/*
 * Converts between degrees, steps, RPM and step frequency for a given steps-per-revolution, and
 * solves for the cruise frequency that covers a step count in a set time.
 */
using System;

namespace Jaldalix.StepMotors.Motors
{
    public static class StepMotorUnitConverter
    {
        public static uint ConvertDegreesToSteps(double degrees, uint stepsPerRevolution)
        {
            return (uint) Math.Round(degrees*stepsPerRevolution/360);
        }

        public static double ConvertStepsToDegrees(uint steps, uint stepsPerRevolution)
        {
            // Rounds to whole degrees: 1 step at 200 steps per revolution gives 1.8, returned as
            // 2.
            return (uint) Math.Round(steps*360.0/stepsPerRevolution);
        }

        public static ushort ConvertRPMToFrequency(double speed, uint stepsPerRevolution)
        {
            // For example, 60 rpm at 200 steps per revolution is 200 Hz; the result is rounded and
            // cast to ushort.
            return (ushort)Math.Round(speed * stepsPerRevolution / 60.0); // 60 - rpm to rps
        }

        public static double ConvertFrequencyToRPM(ushort frequency, uint stepsPerRevolution)
        {
            return frequency * 60.0 / stepsPerRevolution;
        }

        public static double RoundDown(double valueToRound, int digits)
        {
            var pow10N = Math.Pow(10, digits);
            // For example, RoundDown(1.239, 2) gives 1.23.
            return (Math.Floor(valueToRound * pow10N) / pow10N);
        }

        /// <summary>
        /// Finds the cruise frequency f, taken as the smaller root of
        /// squareCoefficient*f^2 - time*f + |steps| = 0. Throws when there is no real root, or when
        /// the cruise phase would last less than 0.1 time units. The sign of steps is ignored.
        /// </summary>
        public static ushort CalculateFrequency(double startFrequencyRatio, double endFrequencyRatio, int steps,
            double time, ushort acceleration, ushort deceleration)
        {
            double stepCount = Math.Abs(steps);
            double k1 = startFrequencyRatio;
            double k2 = endFrequencyRatio;

            // Each coefficient times f squared is the step shortfall of a linear ramp between k
            // times f and f at that rate, compared with running at f throughout; a zero rate means
            // no ramp.
            double accelerationCoefficient = acceleration == 0 ? 0 : ((1 - 2 * k1 + k1 * k1) / (2 * acceleration));
            double decelerationCoefficient = deceleration == 0 ? 0 : ((1 - 2 * k2 + k2 * k2) / (2 * deceleration));
            double squareCoefficient = accelerationCoefficient + decelerationCoefficient;

            double d = time * time - 4 * squareCoefficient * stepCount;
            if (d < 0)
            {
                throw new ApplicationException("d < 0");
            }

            // Worked example: k1 = k2 = 0, both rates 100, 100 steps and time 3 give a coefficient
            // of 0.01, d = 5, f ≈ 38.2, t1 = t3 ≈ 0.38 and t2 ≈ 2.24, so 38 is returned.
            double fSpeed = (time - Math.Sqrt(d))/(2 * squareCoefficient);
            double t1 = acceleration == 0 ? 0 : (1 - k1) * fSpeed / acceleration;
            double t3 = deceleration == 0 ? 0 : -(k2 - 1) * fSpeed / deceleration;

            double t2 = time - t1 - t3;
            if (t2 < 0.1)
            {
                throw new ApplicationException("t2 < 0.1");
            }

            return (ushort)Math.Round(fSpeed);
        }
    }
}
