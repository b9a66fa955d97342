using System;
using System.Runtime.CompilerServices;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Jaldalix.StepMotors.Monitors
{
    /// <summary>
    /// Polls a condition on a timer and raises TurnedOn or TurnedOff only when the result changes.
    /// Polling continues until Stop.
    /// </summary>
    public class Monitor
    {
        private readonly Timer _timer;
        private bool _lastMonitoringStatus;
        private readonly MonitoringMethodHandler _monitoringMethod;

        public delegate bool MonitoringMethodHandler();

        public event EventHandler TurnedOn;
        public event EventHandler TurnedOff;

        public double Interval
        {
            get { return _timer.Interval; }
            set { _timer.Interval = value; }
        }

        /// <summary>
        /// The interval is in milliseconds. Nothing is polled until Start.
        /// </summary>
        public Monitor(MonitoringMethodHandler monitoringMethod, int interval = 500)
        {
            _timer = new Timer();
            _timer.Elapsed += TimerElapsed;
            Interval = interval;

            _monitoringMethod = monitoringMethod;
        }

        public virtual void Start()
        {
            // Resetting to false means a condition that is already true raises TurnedOn on the
            // first poll.
            _lastMonitoringStatus = false; 
            _timer.Start();
        }

        public virtual void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so handlers run off the
        /// caller's thread. Polls that overlap when one outlasts the interval run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                bool monitoringStatus = _monitoringMethod();
                if (_lastMonitoringStatus != monitoringStatus)
                {
                    _lastMonitoringStatus = monitoringStatus;

                    if (monitoringStatus)
                    {
                        OnTurnedOn(EventArgs.Empty);
                        
                    }
                    else
                    {
                        OnTurnedOff(EventArgs.Empty);
                    }
                }
            }
            catch (Exception)
            {
                // An exception, from the polled method or from a handler, ends only this poll;
                // polling goes on until Stop.
            }
        }

        protected void OnTurnedOn(EventArgs e)
        {
            var handler = TurnedOn;
            if (handler != null) handler(this, e);
        }

        protected void OnTurnedOff(EventArgs e)
        {
            var handler = TurnedOff;
            if (handler != null) handler(this, e);
        }
    }
}
