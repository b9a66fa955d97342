/*
 * Turns degree and RPM requests into step counts and frequencies for an IMotorController, and
 * reports progress through events. Move(degrees) raises CommandIsRun, programs the steps and
 * deceleration, starts the move, then polls the remaining steps until they reach zero, which
 * raises CommandIsDone. Stop ends polling and also raises CommandIsDone. Initialize validates the
 * frequency settings and pushes them to the controller. Once the controller reports its device
 * missing, CommandIsDone is no longer raised.
 */
using System;
using Jaldalix.StepMotors.HardwareControllers;
using Jaldalix.StepMotors.Monitors;
using Jaldalix.OxLogger;

namespace Jaldalix.StepMotors.Motors
{
    internal class StepMotor : IMotor
    {
        protected readonly Monitor PositionMonitor;
        protected enum Direction { Ccw, Cw }
        /// <summary>
        /// Latched true by the controller's DeviceNotFound and never reset here; from then on it
        /// blocks CommandIsDone.
        /// </summary>
        private bool _isDeviceNotFound;
        private ushort _frequency;

        protected readonly IMotorController MotorController;

        protected ushort StartFrequency;
        protected ushort EndFrequency;
        protected ushort DefaultFrequency;
        protected ushort Acceleration;
        protected ushort MaxDecelerationSteps;
        protected ushort MaxFrequency;
        protected Direction CurrentDirection;

        protected uint StepsPerRevolution;

        public event EventHandler CommandIsDone;
        public event EventHandler CommandIsRun;
        public event EventHandler DeviceNotFound;

        public StepMotor(IMotorController motorController, StepMotorSettings settings)
        {
            _isDeviceNotFound = false;

            MotorController = motorController;

            StartFrequency = settings.StartFrequency;
            EndFrequency = settings.EndFrequency;
            DefaultFrequency = settings.DefaultFrequency;
            Acceleration  = settings.Acceleration;
            StepsPerRevolution = settings.StepsPerRevolution;
            MaxDecelerationSteps = settings.MaxDecelerationSteps;
            MaxFrequency = settings.MaxFrequency;

            MotorController.DeviceNotFound += ((a, b) =>
            {
                _isDeviceNotFound = true;
                OnDeviceNotFound(b); 
            });

            // Polls every 500 ms by default and fires TurnedOn when the remaining steps go from
            // non-zero to zero; it keeps polling after that until stopped.
            PositionMonitor = new Monitor(GetPositionIsSet);
            PositionMonitor.TurnedOn += PositionMonitorTurnedOn;

            Log.Write("Motor created", this);
        }

        public double MaxSpeed
        {
            get { return StepMotorUnitConverter.ConvertFrequencyToRPM(MaxFrequency, StepsPerRevolution); }
        }

        public double DefaultSpeed
        {
            get { return StepMotorUnitConverter.ConvertFrequencyToRPM(DefaultFrequency, StepsPerRevolution); }
        }

        public void SetSpeed(double speed)
        {
            // Example: MaxFrequency 1000 Hz at 200 steps per revolution gives a MaxSpeed of 300
            // rpm, so 301 throws and nothing is sent.
            if (MaxSpeed < speed) throw new ArgumentException("The speed exceeds the maximum value", "speed");

            // For example, 60 rpm at 200 steps per revolution becomes 200 Hz.
            _frequency = StepMotorUnitConverter.ConvertRPMToFrequency(speed, StepsPerRevolution);
            
            MotorController.SetFrequency(_frequency);

            Log.Write("Frequency: " + _frequency, this);
        }

        public void SetCwDirection()
        {
            MotorController.SetCwDirection();
            CurrentDirection = Direction.Cw;
        }

        public void SetCcwDirection()
        {
            MotorController.SetCcwDirection();
            CurrentDirection = Direction.Ccw;
        }

        public virtual void Move(double degrees)
        {
            OnCommandIsRun(EventArgs.Empty);

            // For example, 90 degrees at 200 steps per revolution gives 50 steps, and 15% of 50
            // truncates to 7 deceleration steps.
            var steps = StepMotorUnitConverter.ConvertDegreesToSteps(degrees, StepsPerRevolution);
            SetOptimalDecelerationSteps(steps);

            Log.Write(string.Format("Move to {0} steps", steps), this);
            MotorController.SetNumberOfSteps(steps);
            MotorController.MoveNumberOfSteps();

            // Start clears the monitor's last status, so each move reports completion again even
            // if the previous move had already ended.
            PositionMonitor.Start();
        }

        public virtual void Move()
        {
            // Continuous motion has no step target, so position polling is stopped and no
            // CommandIsDone comes until Stop.
            PositionMonitor.Stop();
            OnCommandIsRun(EventArgs.Empty);
            MotorController.Move();
        }

        public virtual void Stop()
        {
            PositionMonitor.Stop();
            MotorController.Stop();
            OnCommandIsDone(EventArgs.Empty);
        }

        public void Initialize()
        {
            // Requires StartFrequency < DefaultFrequency <= MaxFrequency. For example, 100, 400,
            // 1000 passes, while a start of 400 with a default of 400 throws. EndFrequency and
            // Acceleration are not checked.
            if (StartFrequency >= DefaultFrequency || DefaultFrequency > MaxFrequency)
            {
                Log.Write("Incorrect motor parameters. Program will be closed", this, Log.MessageType.Error);
                throw new ApplicationException("Incorrect motor parameters");
            }

            MotorController.SetStartFrequency(StartFrequency);
            MotorController.SetEndFrequency(EndFrequency);
            MotorController.SetAcceleration(Acceleration);
            MotorController.SetFrequency(DefaultFrequency);

            Log.Write("Motor initialized", this);
        }

        protected virtual void PositionMonitorTurnedOn(object sender, EventArgs e)
        {
            OnCommandIsDone(EventArgs.Empty);
        }

        /// <summary>
        /// The cap keeps the value within MaxDecelerationSteps, which is a ushort, so the cast
        /// below never truncates.
        /// </summary>
        protected void SetOptimalDecelerationSteps(uint numbersOfSteps) // 15 steps for 100 = 15% !
        {
            uint steps = (uint)(0.15 * numbersOfSteps);

            if (steps > MaxDecelerationSteps)
            {
                steps = MaxDecelerationSteps;
            }

            MotorController.SetDecelerationSteps((ushort)steps);
        }

        /// <summary>
        /// When a remaining-steps read fails, OsmController returns 0, which reads as done, but it
        /// sets the DeviceNotFound latch first, so CommandIsDone stays silent.
        /// </summary>
        private bool GetPositionIsSet()
        {
            return MotorController.GetRemainingSteps() == 0;
        }

        private void OnDeviceNotFound(EventArgs e)
        {
            EventHandler handler = DeviceNotFound;
            if (handler != null) handler(this, e);
        }

        protected void OnCommandIsDone(EventArgs e)
        {
            if (_isDeviceNotFound) return;

            EventHandler handler = CommandIsDone;
            if (handler != null) handler(this, e);
        }

        public void OnCommandIsRun(EventArgs e)
        {
            EventHandler handler = CommandIsRun;
            if (handler != null) handler(this, e);
        } 
    }
}
